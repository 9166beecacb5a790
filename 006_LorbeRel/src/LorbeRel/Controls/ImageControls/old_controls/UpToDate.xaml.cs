using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for UpToDate.xaml
    /// </summary>
    public partial class UpToDate : UserControl
    {
        public UpToDate()
        {
            // Loads UpToDate.xaml; the control renders empty if this call is removed.
            InitializeComponent();
        }
    }
}
