namespace TordeNia.Widget.Video;

using System.Windows.Controls;

/// <summary>
///     Interaction logic for ComposeInviteView.xaml
/// </summary>
public partial class ComposeInviteView : UserControl
{
    public ComposeInviteView()
    {
        // Loads the markup from ComposeInviteView.xaml; named elements exist only after this.
        InitializeComponent();
    }
}
