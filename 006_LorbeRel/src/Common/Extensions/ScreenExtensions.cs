/*
 * Picks a scale for each screen and finds which screen holds a WPF window, using its Win32 handle.
 * Screens at or below a configured width or height get the configured low-screen scale. Others get
 * null, meaning no scaling.
 */
using TordeNia.Widget.Common;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace TordeNia.Widget.Common
{
    public class ScaleProvider : IScaleProvider
    {
        // Properties

        private ISettingsProvider _settingsProvider;

        // Constructor

        public ScaleProvider(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        // Public Methods

        public double? GetScale(Screen screen)
        {
            // Either dimension is enough. With limits of 1280x800, a 1366x768 screen matches on
            // height alone.
            if (screen.Bounds.Width <= _settingsProvider.LowScreenWidth ||
                screen.Bounds.Height <= _settingsProvider.LowScreenHeight)
            {
                return _settingsProvider.LowScreenScale;
            }

            return null;
        }
    }

    public static class ScreenExtensions
    {
        /// <summary>
        /// Gets the screen that holds most of the window
        /// </summary>
        public static Screen ScreenFor(this Window window)
        {
            return Screen.FromHandle(new WindowInteropHelper(window).Handle);
        }
    }
}
