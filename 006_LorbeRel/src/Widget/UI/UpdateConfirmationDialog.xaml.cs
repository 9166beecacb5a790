namespace TordeNia.Widget.Launcher.UI
{
    using Common;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows;

    /// <summary>
    /// Interaction logic for UpdateConfirmationDialog.xaml
    /// </summary>
    public partial class UpdateConfirmationDialog : Window
    {
        public UpdateConfirmationDialog(Icon icon, string installedVersionNumber, string availableVersionNumber)
        {
            InitializeComponent();

            Icon = icon.ToImageSource();

            InstalledVersionNumberLabel.Content = installedVersionNumber;
            AvailableVersionNumberLabel.Content = availableVersionNumber;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var dialogResult = DialogResult;

            // When we call Close from below the DialogResult is true but this handler
            // is processed a second time, so we want to stop it actually closing the
            // second time round, because then we wont be able to set the DialogResult
            if (dialogResult == true)
            {
                return;
            }

            // Reached for any other close, such as the title-bar button or Alt+F4. Only OK lets it
            // close, and ShowDialog then returns false because DialogResult was never set.
            var answer = MessageBox.Show(
                "The update will now abort.\r\n\r\nAre you okay with this?",
                "Cancelling Update",
                MessageBoxButton.OKCancel);

            if (answer != MessageBoxResult.OK)
            {
                e.Cancel = true;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so the Closing handler sees true and skips the abort prompt.
            DialogResult = true;

            Close();
        }
    }
}
