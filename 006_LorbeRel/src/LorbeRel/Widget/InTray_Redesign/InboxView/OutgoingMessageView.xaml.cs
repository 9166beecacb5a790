using System.Windows.Controls;

namespace TordeNia.Widget.InTray;

/// <summary>
///     Interaction logic for OutgoingMessageView.xaml
/// </summary>
public partial class OutgoingMessageView : UserControl
{
    /// <summary>
    /// Only loads OutgoingMessageView.xaml; the layout is in the XAML.
    /// </summary>
    public OutgoingMessageView()
    {
        InitializeComponent();
    }
}
