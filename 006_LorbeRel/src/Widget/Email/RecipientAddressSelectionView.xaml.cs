/*
 * Code-behind for a recipient picker with a text box, a pop-up list (DropDown) and a ListBox,
 * driven by the view model received through DataContext. Moving the window, clicking outside the
 * control and pop-up, clicking the text box or a list item, or focusing the text box all close the
 * pop-up. The typed text goes to the view model's AddManualRecipient when focus leaves or Escape,
 * Up or Down is pressed. Clicking a list item sets SelectedItem, and ItemsChanged scrolls the list
 * to its end.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TordeNia.Widget.Common;

namespace TordeNia.Widget.Email
{
    public partial class RecipientAddressSelectionView
    {
        private IRecipientAddressSelectionViewModel _viewModel;

        public RecipientAddressSelectionView()
        {
            InitializeComponent();
        }

        private void Root_Loaded(object sender, RoutedEventArgs e)
        {
            // The hosting window is watched so that clicks and moves anywhere in it can close the
            // pop-up.
            var window = Window.GetWindow((DependencyObject)sender);
            window.LocationChanged += Window_LocationChanged;
            window.PreviewMouseDown += Window_PreviewMouseDown;
        }

        private void Window_LocationChanged(object sender, EventArgs e)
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

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Down || e.Key == Key.Up)
            {
                DropDown.IsOpen = false;
                _viewModel.AddManualRecipient(txtInput.Text);
            }
        }

        private void Window_PreviewMouseDown(object sender,MouseButtonEventArgs e)
        {
            // The pop-up stays open if the click lands on either the control or the pop-up itself.
            if (!Root.IsMouseOver)
            {
                if (!DropDown.IsMouseOver)
                {
                    DropDown.IsOpen = false;
                }
            }
        }

        private void Root_DataContextChanged(object sender,DependencyPropertyChangedEventArgs e)
        {
            if (Root.DataContext == null)
            {
                // A null context leaves the previous view model in place.
                return;
            }

            _viewModel = (IRecipientAddressSelectionViewModel)Root.DataContext;
            _viewModel.ItemsChanged += ViewModel_ItemsChanged;
        }

        private void ViewModel_ItemsChanged(object sender, EventArgs e)
        {
            var scrollViewer = ListBox.GetVisualChild<ScrollViewer>();
            if (scrollViewer == null)
            {
                return;
            }

            // The short delay lets the list lay out the new items first, and BeginInvoke moves the
            // scroll back onto the UI thread.
            var _ = Task.Factory.StartNew(async () =>
            {
                await Task.Delay(1);
                scrollViewer.Dispatcher.BeginInvoke(new Action(scrollViewer.ScrollToBottom));
            });
        }

        private void TextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DropDown.IsOpen = false;
        }

        private void ListBoxItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var listBoxItem = (ListBoxItem)sender;
            _viewModel.SelectedItem = (TordeNia.DataAccess.Contacts.IRecipient)listBoxItem.DataContext;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // A pointer over the pop-up means a list click caused the focus loss, so that click
            // sets SelectedItem instead.
            if (!DropDown.IsMouseOver)
            {
                _viewModel.AddManualRecipient(txtInput.Text);
            }
        }
    }
}
