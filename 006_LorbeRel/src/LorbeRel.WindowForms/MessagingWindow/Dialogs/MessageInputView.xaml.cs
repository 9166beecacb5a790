using TordeNia.Widget.Common;
using System.Windows;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Interaction logic for MessageInputView.xaml
    /// </summary>
    public partial class MessageInputView : UserControl
    {
        /// <summary>
        /// Only these characters, plus any whitespace, get through MessageTextBox_PreviewTextInput.
        /// </summary>
        private readonly char[] acceptableCharacters = @"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ`1234567890-=[]\;',./~!@#$%^&*()_+{}|:""<>?£€≤≥αβγδεζηθλμξπρςστυφχψωΑΒΔΘΠΣΩ§©®™±*•²³".ToCharArray();
        /// <summary>
        /// Effective DPI of the window's current screen, read on load and on every move, used to
        /// scale the popup offsets.
        /// </summary>
        private uint dpiX;
        private uint dpiY;

        // see PlacementCallback()
        private double windowWidth;

        public MessageInputView()
        {
            InitializeComponent();
            Loaded += MessageInputView_Loaded;
        }

        /// <summary>
        /// We need this in order to get the Windows X/Y coordinates
        /// </summary>
        private void MessageInputView_Loaded(object sender, RoutedEventArgs e)
        {
            var w = System.Windows.Window.GetWindow(MessageInput);

            // When a new window opens, we want the MessagePreviewPopup to show up there instead
            // of the MainMenuWindow- this means registering the additional window's location and
            // opening the popup in the relevant location. 
            MessagePreviewPopup.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(customPopupPlacementCallback);

            ScreenHelper.GetDpi(w.CurrentScreen(), ScreenHelper.DpiType.Effective, out dpiX, out dpiY);

            // 40.. adds on an offset so that the popup doesn't take up whole screen
            double offset = MessagePreviewPopup.MinWidth;
            // Changing the width and restoring it makes the popup re-place itself, so the
            // placement callback runs again with current values.
            MessagePreviewPopup.Width = offset + 40;
            MessagePreviewPopup.Width = offset;

            // need to register the window because it's size can be changed (e.g. maximise)
            // Also, the CustomPopupPlacementCallback only gets the size of the window, not position
            // so it can't be worked out that way an it's calculated in the location changed event
            windowWidth = w.Width;
            if (w != null)
            {
                // The DPI is read again on each move because the window may cross to a screen with
                // a different scale.
                w.LocationChanged += (locationSender, args) =>
                {
                    ScreenHelper.GetDpi(w.CurrentScreen(), ScreenHelper.DpiType.Effective, out this.dpiX, out this.dpiY);

                    MessagePreviewPopup.Width = offset + 40;
                    MessagePreviewPopup.Width = offset;
                };
            }
        }

        /// <summary>
        /// This function is called at the time the popup gets opened. This means we can get the 
        /// widow position dynamically before putting the popup window on screen. This means
        /// we don't need to know the mainwindow coordinates at load, or to have a register the
        /// main window location change event.
        /// Returns a set of allowed placements for showing the popup window. They are iterated through
        /// until one is found that shows the window on screen.
        /// </summary>
        private CustomPopupPlacement[] customPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            // These are defined in device independeant pixels, so need to convert from default 96 dpi to actual dpi
            decimal x = Convert.ToDecimal(windowWidth + 40) / 96 * dpiX;
            // Offsets scale from 96 dpi. At 144 dpi with a window 400 wide, x = 440 / 96 * 144 =
            // 660 and y = -90 / 96 * 144 = -135.
            decimal w = Convert.ToDecimal(-MessagePreviewPopup.Width - 40) / 96 * dpiX;
            decimal y = Convert.ToDecimal(-90) / 96 * dpiY;

            // The popup tries these in order. The first is offset to the right by the window width
            // plus 40, and the second to the left by the popup width plus 40, used if the first
            // goes off screen.
            CustomPopupPlacement[] placements =
                new CustomPopupPlacement[] {
                    // Per vertical / horizontal defaults,
                    new CustomPopupPlacement(new Point(Convert.ToDouble(x), Convert.ToDouble(y)), PopupPrimaryAxis.Vertical),
                    new CustomPopupPlacement(new Point(Convert.ToDouble(w), Convert.ToDouble(y)), PopupPrimaryAxis.Vertical),//default
                };

            return placements;
        }

        /// <summary>
        /// Lets through only the characters a text message can carry.
        /// </summary>
        private void MessageTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The whole composition is rejected if any one character is outside the list.
            e.Handled = !e.Text.All(c => char.IsWhiteSpace(c) || acceptableCharacters.Contains(c));
        }

        private void ScrollViewer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking anywhere in the scroll area gives keyboard focus to the input box.
            bool hasFocus = MessageInput.Focus();
        }
    }
}
