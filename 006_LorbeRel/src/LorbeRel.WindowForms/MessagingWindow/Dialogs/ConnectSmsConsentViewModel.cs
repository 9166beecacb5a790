/*
 * View model for the SMS consent dialog: it keeps the yes/no behaviour of its base class and adds
 * a help link taken from the settings provider.
 */
namespace TordeNia.Widget.MessagingWindow
{
    using System.Windows;
    using TordeNia.Widget.Common.ViewModels;

    public class ConnectSmsConsentViewModel : YesNoViewModelBase, IConnectSmsConsentViewModel
    {
        #region Fields

        /// <summary>
        /// HelpUrl reads from this provider on every access, so the link follows the provider's
        /// current value.
        /// </summary>
        private readonly ISettingsProvider _settingsProvider;
        

        #endregion

        public ConnectSmsConsentViewModel(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        /// <summary>
        /// Define the Help link URL
        /// </summary>
        public string HelpUrl => _settingsProvider.BuddyHelpUrl;
    }
}
