using System.Windows.Controls;

namespace TordeNia.Widget.InTray;

/// <summary>
///     Interaction logic for ClinicalRecordStatusView.xaml
/// </summary>
public partial class ClinicalRecordStatusView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML. Any behaviour belongs to the bound data context.
    /// </summary>
    public ClinicalRecordStatusView()
    {
        InitializeComponent();
    }
}
