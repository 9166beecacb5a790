/*
 * Modal choice dialog: the save button closes it with DialogResult true and the continue button
 * closes it with false, so a ShowDialog caller gets the choice back.
 */
using System.Windows;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Interaction logic for AddAttachmentToPatientRecordDialog.xaml
    /// </summary>
    public partial class AddAttachmentToPatientRecordDialog : Window
    {
        public AddAttachmentToPatientRecordDialog()
        {
            InitializeComponent();
        }

        private void btnContinueWithoutSaving_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult can only be set on a window opened with ShowDialog, because WPF throws
            // InvalidOperationException otherwise.
            DialogResult = false;
            Close();
        }

        private void btnSaveToRecord_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
