/*
 * Code-behind for a template picker that closes its DropDown popup whenever the user acts
 * elsewhere: the window moves, a list item is pressed, the text box gets focus, or the mouse is
 * pressed outside both this control and the popup. It also listens to the view model's
 * ItemsChanged event and scrolls the list back to the top.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TordeNia.Widget.Common;

namespace TordeNia.Widget.MessagingWindow
{
    public partial class TemplateSelectionView : UserControl
    {

        private ITemplateSelectionViewModel _viewModel;

        public TemplateSelectionView()
        {
            this.InitializeComponent();
        }

        
        /// <summary>
        /// The handlers are attached on load because the hosting window can only be found once the
        /// control sits inside one.
        /// </summary>
        private void Root_Loaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow((UserControl)sender);
            window.LocationChanged += Window_LocationChanged;
            window.PreviewMouseDown += Window_PreviewMouseDown;
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            this.DropDown.IsOpen = false;
        }

        
        private void ListBoxItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DropDown.IsOpen = false;
        }

        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.DropDown.IsOpen = false;
        }

        /// <summary>
        /// The popup has its own visual tree, so a press inside it is not over Root and must be
        /// checked separately to keep the popup open.
        /// </summary>
        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.Root.IsMouseOver)
            {
                if (!this.DropDown.IsMouseOver)
                {
                    this.DropDown.IsOpen = false;
                }
                
            }
        }

        private void Root_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Root.DataContext == null)
            {
                return;
            }
            // Each non-null data context adds another ItemsChanged subscription, and earlier ones
            // stay attached.
            this._viewModel = this.Root.DataContext as ITemplateSelectionViewModel;

            _viewModel.ItemsChanged += ViewModel_ItemsChanged;
        }


        private void ViewModel_ItemsChanged(object sender, EventArgs e)
        {

            // Scrolling works through the ScrollViewer found under the ListBox, and nothing
            // happens if none is found.
            var scrollViewer = ListBox.GetVisualChild<ScrollViewer>();
            if (scrollViewer == null) return;
                
            scrollViewer.ScrollToTop();
        }

        
    }
}
