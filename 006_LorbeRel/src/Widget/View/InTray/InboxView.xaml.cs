/*
 * Hosts the in-tray view, passes its hosting window to the view model, and closes the
 * PopupTriageFilter and DropDown popups when the window moves, when the application loses
 * activation, or when a mouse press lands outside them. The Loaded handler attaches these event
 * handlers and the Unloaded handler detaches them, so changes to one must be mirrored in the
 * other.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TordeNia.Widget.ViewModels.InTray;

namespace TordeNia.Widget.InTray
{
    public partial class InboxView : UserControl, IInboxView
    {
        private IInboxViewModel _viewModel;
        /// <summary>
        /// Kept so that Unloaded detaches from the same window it attached to; it stays null when
        /// loading happens in design mode.
        /// </summary>
        private Window _window;

        public InboxView(IInboxViewModel viewModel)
        {
            _viewModel = viewModel;
            InitializeComponent();
        }

        private void InTrayWindow1_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel.SetView(Window.GetWindow(this));

            // The designer has no real hosting window, so window events are hooked only at run
            // time.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                var window = Window.GetWindow((DependencyObject) sender);
                _window = window;
                window.LocationChanged += Window_LocationChanged;
                window.PreviewMouseDown += Window_PreviewMouseDown;
            }

            // Application.Current outlives this control, so this subscription keeps the view
            // reachable until Unloaded removes it.
            System.Windows.Application.Current.Deactivated += App_Deactivated;
        }

        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DropDown.IsOpen = true;
        }

        private void InTrayWindow1_Unloaded(object sender, RoutedEventArgs e)
        {
            _viewModel.UnsetView();

            if (_window != null)
            {
                _window.LocationChanged -= Window_LocationChanged;
                _window.PreviewMouseDown -= Window_PreviewMouseDown;
                _window = null;
            }

            System.Windows.Application.Current.Deactivated -= App_Deactivated;
        }

        private void App_Deactivated(object sender, EventArgs e)
        {
            this.PopupTriageFilter.IsOpen = false;
            DropDown.IsOpen = false;
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            this.PopupTriageFilter.IsOpen = false;
            DropDown.IsOpen = false;
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Preview events tunnel, so this runs before controls inside the window handle the
            // press. Each popup closes only when the pointer is over neither this control nor that
            // popup.
            if (!InTrayWindow1.IsMouseOver)
            {
                if (!PopupTriageFilter.IsMouseOver)
                {
                    PopupTriageFilter.IsOpen = false;
                }
            }
            
            if (!InTrayWindow1.IsMouseOver)
            {
                if (!DropDown.IsMouseOver)
                {
                    DropDown.IsOpen = false;
                }
            }
        }
    }
}
