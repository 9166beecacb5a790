/*
 * Code-behind that opens the ellipsis button's context menu when the button is clicked.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.Logon
{
    /// <summary>
    /// Interaction logic for UserAccountView.xaml
    /// </summary>
    public partial class UserAccountView : UserControl
    {
        public UserAccountView()
        {
            InitializeComponent();
        }

        private void OnEllipsisButtonClick(object sender, System.Windows.RoutedEventArgs eventArgs)
        {
            var button = sender as Button;
            // ContextMenu lives outside the visual tree, so it must be handed the view's
            // DataContext for its bindings to resolve.
            button.ContextMenu.DataContext = DataContext;
            button.ContextMenu.IsOpen = true;
        }
    }
}
