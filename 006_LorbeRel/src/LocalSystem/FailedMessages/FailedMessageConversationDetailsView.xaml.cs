/*
 * Code-behind for a user control that, once loaded outside the designer, finds its host window and
 * subscribes to that window's location-changed and preview mouse-down events.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordeNia.Widget.InTray.FailedMessages
{
    /// <summary>
    /// Interaction logic for FailedMessageConversationDetailsView.xaml
    /// </summary>
    public partial class FailedMessageConversationDetailsView : UserControl
    {
        public FailedMessageConversationDetailsView()
        {
            InitializeComponent();

            // Window lookup waits for Loaded, since the control must sit in a window's visual tree
            // before Window.GetWindow can find that window.
            Loaded += FailedMessageConversationDetailsView_Loaded;
        }

        private void FailedMessageConversationDetailsView_Loaded(object sender, RoutedEventArgs e)
        {
            // In the designer the handler stops here, so no window events are hooked.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            var win = Window.GetWindow(sender as UIElement);

            win.LocationChanged += Window_LocationChanged;
            // PreviewMouseDown tunnels from the window down, so this handler sees presses anywhere
            // in the window before child elements do.
            win.PreviewMouseDown += Window_PreviewMouseDown;
        }

        private void Window_LocationChanged(object sender, System.EventArgs e)
        {
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
