/*
 * Code-behind for the instant video room view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.Video
{
    public partial class StartInstantVideoRoomView : UserControl
    {
        public StartInstantVideoRoomView()
        {
            this.InitializeComponent();
        }
    }
}
