/*
 * Window variant of BuddyWindowBase. It places the constructor's content in its presenter and
 * exposes Root so Scale can resize it. The user can drag it by the title area with the left
 * button, and code can hide or show its close button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TordeNia.Widget.Common.Views;

namespace TordeNia.Widget.Common
{
    /// <summary>
    /// Interaction logic for SlimWindow.xaml
    /// </summary>
    public partial class SlimWindow : BuddyWindowBase, IBuddyCustomWindow
    {
        public SlimWindow(object content)
        {
            InitializeComponent();
            WindowContentPresenter.Content = content;
        }

        public override UIElement InnerContent => WindowContentPresenter;

        public override FrameworkElement ContentRoot => Root;

        // Events

        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left mouse button is down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Close running instance
            this.Close();
        }

        // Public Functions

        public void HideCloseButton()
        {
            // Hidden rather than Collapsed keeps the button's layout space, so the title area does
            // not shift.
            CloseButton.Visibility = Visibility.Hidden;
        }

        public void ShowCloseButton()
        {
            CloseButton.Visibility = Visibility.Visible;
        }
    }
}
