/*
 * Notice window whose OK button just closes it; it sets no DialogResult, so the caller gets no
 * choice back.
 */
using System.Windows;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Interaction logic for MessageSentDialog.xaml
    /// </summary>
    public partial class MessageSentDialog : Window
    {
        public MessageSentDialog()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
