using System.Windows.Controls;

namespace TordeNia.Widget.InTray;

/// <summary>
///     Interaction logic for ConversationDetailsView.xaml
/// </summary>
public partial class ConversationDetailsView : UserControl
{
    /// <summary>
    /// Only loads ConversationDetailsView.xaml. The view has no code-behind logic.
    /// </summary>
    public ConversationDetailsView()
    {
        InitializeComponent();
    }
}
