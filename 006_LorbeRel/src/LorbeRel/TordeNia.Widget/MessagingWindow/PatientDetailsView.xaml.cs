/*
 * Code-behind for a WPF user control. Its constructor only loads the control's XAML layout.
 */
using TordeNia.Widget.Common.ViewModels;
using System.Windows.Controls;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Interaction logic for PatientDetailsView.xaml
    /// </summary>
    public partial class PatientDetailsView : UserControl
    {
        public PatientDetailsView()
        {
            InitializeComponent();
        }
    }
}
