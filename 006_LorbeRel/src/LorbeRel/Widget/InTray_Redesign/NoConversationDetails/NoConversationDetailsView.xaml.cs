using System.Windows.Controls;

namespace TordeNia.Widget.InTray;

/// <summary>
///     Interaction logic for NoConversationDetailsView.xaml
/// </summary>
public partial class NoConversationDetailsView : UserControl
{
    /// <summary>
    /// Only loads the XAML shown when no conversation is selected.
    /// </summary>
    public NoConversationDetailsView()
    {
        InitializeComponent();
    }
}
