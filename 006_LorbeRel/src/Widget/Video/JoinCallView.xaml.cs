/*
 * Code-behind for the join-call view; it only loads the XAML-defined layout.
 */
namespace TordeNia.Widget.Video;

using System.Windows.Controls;

public partial class JoinCallView : UserControl
{
    public JoinCallView()
    {
        InitializeComponent();
    }
}
