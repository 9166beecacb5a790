/*
 * Code-behind for the admin note view; its constructor only loads the XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.InTray.Triage
{
    /// <summary>
    ///     Interaction logic for TriageAdminNoteView.xaml
    /// </summary>
    public partial class TriageAdminNoteView : UserControl
    {
        public TriageAdminNoteView()
        {
            InitializeComponent();
        }
    }
}
