using System.Windows.Controls;

namespace TordeNia.Widget.InTray;

/// <summary>
///     Interaction logic for IncomingMessageView.xaml
/// </summary>
public partial class IncomingMessageView : UserControl
{
    /// <summary>
    /// Only loads IncomingMessageView.xaml; the layout is in the XAML.
    /// </summary>
    public IncomingMessageView()
    {
        InitializeComponent();
    }
}
