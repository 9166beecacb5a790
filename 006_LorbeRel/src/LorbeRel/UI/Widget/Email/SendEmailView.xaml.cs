using System.Windows.Controls;

namespace TordeNia.Widget.Email
{
    /// <summary>
    /// The clinician email window's content: the email being written, or the step the send is at.
    /// </summary>
    public partial class SendEmailView : UserControl
    {
        public SendEmailView(ISendEmailViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
