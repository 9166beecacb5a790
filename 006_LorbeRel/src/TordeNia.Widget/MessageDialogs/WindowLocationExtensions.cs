/*
 * Centres a window over its owner window, and does nothing when the owner is missing or not shown.
 */
using System.Windows;

namespace TordeNia.Widget.MessageDialogs
{
    public static class WindowLocationExtensions
    {
        /// <summary>
        /// Centres a message window over its owner.
        /// </summary>
        public static void SetWindowLocation(this Window window, Window owner)
        {
            if (owner == null || !owner.IsVisible)
                return;

            // Each axis is offset by half the size difference: an owner at Left 100 and 800 wide,
            // with a window 200 wide, gives Left 100 + 600 / 2 = 400.
            window.Left = owner.Left + (owner.ActualWidth - window.ActualWidth) / 2;
            window.Top = owner.Top + (owner.ActualHeight - window.ActualHeight) / 2;
        }
    }
}
