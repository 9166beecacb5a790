/*
 * Code-behind for the invite selection view; it only loads the XAML-defined layout.
 */
namespace TordeNia.Widget.Video;

using System.Windows.Controls;

public partial class SelectInviteView : UserControl
{
    public SelectInviteView()
    {
        InitializeComponent();
    }
}
