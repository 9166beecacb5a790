/*
 * Window variant of BuddyWindowBase with its own title area. It shows the constructor's content in
 * its presenter and exposes Root so Scale can resize it. The user can drag it with the left
 * button, minimize it, or close it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TordeNia.Widget.Common.Views;

namespace TordeNia.Widget.Common
{
    /// <summary>
    /// Interaction logic for TitleWindow.xaml
    /// </summary>
    public partial class TitleWindow : BuddyWindowBase, IBuddyCustomWindow
    {
        public TitleWindow(object content)
        {
            InitializeComponent();
            WindowContentPresenter.Content = content;
        }

        public override UIElement InnerContent => WindowContentPresenter;

        public override FrameworkElement ContentRoot => Root;

        // Events

        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is pressed, so this check is needed.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            // The window only moves to the taskbar. It stays open and keeps its content.
            this.WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
