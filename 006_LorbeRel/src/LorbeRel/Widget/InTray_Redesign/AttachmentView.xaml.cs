using System.Windows.Controls;

namespace TordeNia.Widget.InTray;

/// <summary>
///     Interaction logic for AttachmentView.xaml
/// </summary>
public partial class AttachmentView : UserControl
{
    /// <summary>
    /// Builds the controls declared in AttachmentView.xaml; there is no other setup logic.
    /// </summary>
    public AttachmentView()
    {
        InitializeComponent();
    }
}
