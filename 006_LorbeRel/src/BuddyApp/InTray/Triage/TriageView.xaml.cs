using System.Windows.Controls;

namespace TordeNia.Widget.InTray.Triage
{
    /// <summary>
    ///     Interaction logic for TriageView.xaml
    /// </summary>
    public partial class TriageView : UserControl
    {
        public TriageView()
        {
            // Loads the XAML, so it must run before any named control is used.
            InitializeComponent();
        }
    }
}
