using System.Windows.Controls;

namespace TordeNia.Widget.InTray;

/// <summary>
///     Interaction logic for PQView.xaml
/// </summary>
public partial class PqView : UserControl
{
    /// <summary>
    /// The x:Class in PQView.xaml must name PqView, which differs in case from the file name.
    /// </summary>
    public PqView()
    {
        InitializeComponent();
    }
}
