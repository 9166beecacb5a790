/*
 * A WPF toolbar control that shows user and practice names through its view model, raises
 * DragRequested on a left-button press so the host can move the window, and toggles a drop-down
 * popup. On load it subscribes to the host window's move, mouse-down and deactivation events, each
 * of which closes the drop-down. On unload it disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.Toolbar
{
    /// <summary>
    /// Interaction logic for BuddyToolbarView.xaml
    /// </summary>
    public partial class BuddyToolbar : UserControl
    {
        private string _userNameString;
        private string _practiceNameString;

        public BuddyToolbar()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Raised only on a left-button press over the drag area; moving the window is left to the
        /// subscriber.
        /// </summary>
        public event EventHandler DragRequested;

        public void SetViewModel(IBuddyToolbarViewModel viewModel)
        {
            DataContext = viewModel;
        }

        public void SetTitleText(string text)
        {
            // Goes through UserNameString so the text reaches the view model's UserName as well as
            // the backing field.
            UserNameString = text;
        }

        public void SetTitleColour(Brush brush)
        {
            ToolbarDropdown.Foreground = brush;
        }

        public string UserNameString
        {
            get => _userNameString;
            // DataContext must already hold a BuddyToolbarViewModel (set via SetViewModel), since
            // the value is forwarded to it for binding.
            set
            {
                _userNameString = value;
                (DataContext as BuddyToolbarViewModel).UserName = value;
            }
        }

        public string PracticeNameString
        {
            get => _practiceNameString;
            set
            {
                _practiceNameString = value;
                (DataContext as BuddyToolbarViewModel).PracticeName = value;
            }
        }

        private void Drag_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left)
            {
                DragRequested?.Invoke(this, EventArgs.Empty);                
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Sizes the list to Root's width so the drop-down lines up with the toolbar.
            MenuItemListbox.Width = Root.Width;
            // Toggling means a second click on the button closes the popup.
            DropDown.IsOpen = !DropDown.IsOpen;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            DropDown.IsOpen = false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(sender as UserControl);
            // Moving, clicking in or leaving the window all close the popup, so it never stays
            // open apart from the toolbar.
            window.LocationChanged += Window_LocationChanged;
            window.PreviewMouseDown += Window_PreviewMouseDown;
            window.Deactivated += Window_Deactivated;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ((BuddyToolbarViewModel)DataContext).Dispose();
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            DropDown.IsOpen = false;
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DropDown.IsOpen = false;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            DropDown.IsOpen = false;
        }
    }
}
