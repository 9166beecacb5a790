/*
 * Supplies the tray icon and the fixed texts for notifications and menu items. The icon is picked
 * on each read from the settings provider's DarkModeEnabled string. Most labels are built from
 * AppConstants.ApplicationName, so changing that constant renames every menu entry that uses it.
 */
using TordeNia.Widget.Common;
using System.Drawing;

namespace TordeNia.Widget.Launcher
{
    public class ResourceProvider : IResourceProvider
    {
        public string NewMessageText { get; } = "New message received, right click for details or to launch TordeNia";
        public string AssignedTriageText { get; } = "Triage assigned, right click for details or to launch TordeNia";

        private ISettingsProvider _settingsProvider;

        /// <summary>
        /// The provider is kept so that MyGpIcon reads the current setting on every access instead
        /// of caching it once.
        /// </summary>
        public ResourceProvider(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        public Icon MyGpIcon
        {
            get
            {
                // The comparison is ordinal and case-sensitive, so "True", an empty string or null
                // all select the light icon.
                if (_settingsProvider.DarkModeEnabled == "true")
                {
                    return Properties.Resources.Phone_icon_dark;
                }
                else
                {
                    return Properties.Resources.Phone_icon;
                }
            }
        }

        public string NotifyIconText
        {
            get
            {
                return AppConstants.ApplicationName;
            }
        }

        public string QuitButtonText
        {
            get
            {
                return "Quit";
            }
        }
        public string AboutButtonText
        {
            get
            {
                // With an application name of "Widget", this yields "About Widget".
                return $"About {AppConstants.ApplicationName}";
            }
        }

        public string ShowWidgetButtonText
        {
            get
            {
                return $"Show {AppConstants.ApplicationName}";
            }
        }

        public string ResetPositionButtonText
        {
            get
            {
                return $"Reset {AppConstants.ApplicationName} Position on Screen";
            }
        }
    }
}
