/*
 * Code-behind for the send-invite view, which builds its XAML-defined content in the constructor.
 */
using System.Windows;
using System.Windows.Input;

namespace TordeNia.Widget.Video
{
    public partial class SendInviteView
    {
        public SendInviteView()
        {
            this.InitializeComponent();
        }

        private void Toolbar_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
