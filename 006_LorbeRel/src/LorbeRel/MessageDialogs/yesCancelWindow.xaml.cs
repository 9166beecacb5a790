using System.Windows;

namespace TordeNia.Widget.MessageDialogs
{
    /// <summary>
    /// Interaction logic for yesCancelWindow.xaml
    /// </summary>
    public partial class yesCancelWindow : Window
    {

        /// <summary>
        /// Creates a new Message window owned by the passed window
        /// </summary>
        public yesCancelWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        /// <summary>
        /// Copied into the text block only when the window loads, so set it before showing; later
        /// changes are not displayed.
        /// </summary>
        public string Message { get; set; }

        public void SetMessage(string message)
        {
            Message = message;
        }

        public void AddCancelButton(bool showCancel)
        {
            // Collapsed also removes the button from layout, not just hiding it.
            btnNo.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The user's answer: true for Yes, false for Cancel, null if the window was closed otherwise.
        /// </summary>
        public bool? GetUserInput()
        {
            return DialogResult;
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window; it throws if the window was shown without
            // ShowDialog.
            DialogResult = true;
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbMessage.Text = Message;
        }
    }
}
