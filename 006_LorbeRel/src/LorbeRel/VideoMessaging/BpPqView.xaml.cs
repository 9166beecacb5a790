/*
 * Code-behind for a control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.InTray
{
    public partial class BpPqView : UserControl
    {
        public BpPqView()
        {
            InitializeComponent();            
        }
    }
}
