/*
 * Code-behind for the patient-changed view; its constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Interaction logic for PatientChangedView.xaml
    /// </summary>
    public partial class PatientChangedView : UserControl
    {
        #region constructor
        public PatientChangedView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
