using System.Windows;

namespace TordeNia.Widget.MessageDialogs
{
    /// <summary>
    /// Interaction logic for yesNoWindow.xaml
    /// </summary>
    public partial class yesNoWindow : Window
    {

        /// <summary>
        /// Creates a new Message window owned by the passed window
        /// </summary>
        public yesNoWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        /// <summary>
        /// Read once when the window loads; set it before the window is shown.
        /// </summary>
        public string Message { get; set; }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window; this only works when it was opened with ShowDialog.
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
