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
    }
}
