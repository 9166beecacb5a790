/*
 * Code-behind for the no-patient view. Besides loading its markup, it passes a clicked hyperlink's
 * address to Process.Start and marks the navigation handled so the control does not navigate
 * itself.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Interaction logic for NoPatientView.xaml
    /// </summary>
    public partial class NoPatientView : UserControl
    {
        #region constructor
        public NoPatientView()
        {
            InitializeComponent();
        }
        #endregion

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
