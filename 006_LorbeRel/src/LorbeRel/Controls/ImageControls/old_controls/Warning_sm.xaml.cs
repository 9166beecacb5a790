using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for WarningSmall.xaml
    /// </summary>
    public partial class WarningSmall : UserControl
    {
        public WarningSmall()
        {
            // Loads Warning_sm.xaml, whose markup is tied to the WarningSmall class name rather
            // than the file name.
            InitializeComponent();
        }
    }
}
