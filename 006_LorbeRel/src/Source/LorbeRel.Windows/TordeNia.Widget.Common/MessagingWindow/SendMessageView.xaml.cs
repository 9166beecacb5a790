/*
 * Code-behind for a WPF control that loads its XAML and binds it to the given send-message view
 * model.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    ///     Interaction logic for SendMessageView.xaml
    /// </summary>
    public partial class SendMessageView : UserControl
    {
        public SendMessageView(ISendMessageViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
