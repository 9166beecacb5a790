using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for Refresh2.xaml
    /// </summary>
    public partial class Refresh2 : UserControl
    {
        public Refresh2()
        {
            // Creates the elements declared in Refresh2.xaml, which the control needs in order to
            // render.
            InitializeComponent();
        }
    }
}
