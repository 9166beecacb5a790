/*
 * Code-behind that closes the DropDown popup whenever it could be left stranded or stale. That
 * happens when the host window moves or deactivates, when a list item is pressed, when the text
 * box gains focus, or when a click lands outside both this control and the popup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordeNia.Widget.MessageTemplates
{
    public partial class AdditionalCodeSelectionView : UserControl
    {
        public AdditionalCodeSelectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handlers hook the host window, so a window must exist by Loaded. Window.GetWindow
        /// returns null otherwise, and the next line would throw.
        /// </summary>
        private void Root_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(sender as UserControl);
            window.LocationChanged += Window_LocationChanged;
            window.PreviewMouseDown += Window_PreviewMouseDown;
            window.Deactivated += Window_Deactivated;
        }

        /// <summary>
        /// A WPF Popup does not follow its owner window, so it is closed rather than left floating.
        /// </summary>
        private void Window_LocationChanged(object sender, System.EventArgs e)
        {
            DropDown.IsOpen = false;
            
        }

        private void Window_Deactivated(object sender, System.EventArgs e)
        {
            DropDown.IsOpen = false;
        }

        private void ListBoxItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DropDown.IsOpen = false;
        }

        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DropDown.IsOpen = false;
        }

        private void Window_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The popup is a separate window, so it gets its own IsMouseOver check to avoid
            // closing on clicks inside it.
            if (!Root.IsMouseOver)
                if (!DropDown.IsMouseOver)
                    DropDown.IsOpen = false;

        }
    }
}
