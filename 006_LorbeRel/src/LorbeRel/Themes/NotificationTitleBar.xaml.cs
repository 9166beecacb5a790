using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordeNia.Widget.Themes
{
    /// <summary>
    /// Title bar of the message windows: the application name, drag to move, close.
    /// </summary>
    public partial class NotificationTitleBar : UserControl
    {
        public NotificationTitleBar()
        {
            InitializeComponent();
            txtTitle.Text = AppConstants.ApplicationName;
        }

        private void Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                Window.GetWindow(this)?.DragMove();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
