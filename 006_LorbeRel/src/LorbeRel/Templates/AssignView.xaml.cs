/*
 * Code-behind for a control that closes its DropDown whenever it could be left open out of place:
 * when the application deactivates, when the host window moves, on a list item press, when the
 * text box gets keyboard focus, or on a mouse press outside both the control and the drop-down.
 * Root_Loaded subscribes to the host window and the application, and Root_Unloaded removes the
 * same handlers and closes the drop-down. AssignRequestArgs carries a message and an assignee.
 */
using TordeNia.Widget.InTray.Triage;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordeNia.Widget.InTray
{
    public class AssignRequestArgs : EventArgs
    {
        public string Message;
        public ITriageEntity Assignee;
    }

    public partial class AssignView : UserControl
    {
        /// <summary>
        /// Host window whose events Root_Loaded hooked; it is kept so Root_Unloaded can unhook that
        /// same instance and then clear it.
        /// </summary>
        Window _window;

        public AssignView()
        {
            InitializeComponent();
        }

        void Root_Loaded(object sender, RoutedEventArgs e)
        {
            // In the designer no host window events are hooked, so _window stays null and
            // Root_Unloaded skips the window cleanup.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                var window = Window.GetWindow(sender as UIElement);
                _window = window;

                window.LocationChanged += Window_LocationChanged;
                window.PreviewMouseDown += Window_PreviewMouseDown;
            }
            
            // Hooked even in design mode; Root_Unloaded removes it in every case.
            App.Current.Deactivated += App_Deactivated;
        }

        void Root_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_window != null)
            {
                _window.LocationChanged -= Window_LocationChanged;
                _window.PreviewMouseDown -= Window_PreviewMouseDown;
                _window = null;
            }

            App.Current.Deactivated -= App_Deactivated;
            DropDown.IsOpen = false;
        }

        void App_Deactivated(object sender, EventArgs e)
        {
            DropDown.IsOpen = false;
        }

        void Window_LocationChanged(object sender, EventArgs e)
        {
            DropDown.IsOpen = false;
        }

        void ListBoxItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DropDown.IsOpen = false;
        }

        void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DropDown.IsOpen = false;
        }

        void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Closes only when the press lands outside both the control and the drop-down. A press
            // on either one leaves it open.
            if (false == Root.IsMouseOver)
            {
                if (false == DropDown.IsMouseOver)
                {
                    DropDown.IsOpen = false;
                }
            }
        }

        private void Root_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
