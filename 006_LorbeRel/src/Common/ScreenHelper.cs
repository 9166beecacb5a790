/*
 * Converts a WinForms screen's pixel bounds into WPF device-independent units, using the monitor
 * DPI queried through Win32. The screen of a window is found from the window's top-left corner.
 * GetDpi picks the monitor from a point just inside the screen's top-left corner. ScreenBounds
 * then scales each coordinate by 96 over the DPI on that axis.
 */
namespace TordeNia.Widget.Common
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows;
    using WinForms = System.Windows.Forms;

    public static class ScreenHelper
    {
        /// <summary>
        /// Values follow the Win32 monitor DPI types and are passed straight to GetDpiForMonitor.
        /// </summary>
        public enum DpiType
        {
            Effective = 0,
            Angular = 1,
            Raw = 2,
        }

        [DllImport("User32.dll", EntryPoint = "MonitorFromPoint")]
        private static extern IntPtr MonitorFromPoint([In] System.Drawing.Point pt, [In] uint dwFlags);

        [DllImport("Shcore.dll", EntryPoint = "GetDpiForMonitor")]
        private static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] DpiType dpiType, out uint dpiX, out uint dpiY);

        /// <summary>
        /// Left and Top are cast to int, so fractional window positions are truncated before the
        /// lookup.
        /// </summary>
        public static WinForms.Screen CurrentScreen(this Window window)
        => WinForms.Screen.FromPoint(new System.Drawing.Point((int)window.Left, (int)window.Top));

        public static Rect ScreenBounds(this WinForms.Screen screen)
        {
            var pixelBounds = screen.Bounds;
            GetDpi(screen, DpiType.Effective, out var dpiX, out var dpiY);
            // Example: at 144 DPI a screen 1920 pixels wide becomes 1920 × 96 / 144 = 1280 units;
            // at 96 DPI the values stay unchanged.
            var bounds = new Rect(
                    x: (pixelBounds.Left * 96) / dpiX,
                    y: (pixelBounds.Top * 96) / dpiY,
                    width: (pixelBounds.Width * 96) / dpiX,
                    height: (pixelBounds.Height * 96) / dpiY
            );
            return bounds;
        }

        public static void GetDpi(WinForms.Screen screen, DpiType dpiType, out uint dpiX, out uint dpiY)
        {
            var point = new System.Drawing.Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1);
            var monitor = MonitorFromPoint(point, 2); // MONITOR_DEFAULTTONEAREST
            GetDpiForMonitor(monitor, dpiType, out dpiX, out dpiY);
        }
    }
}
