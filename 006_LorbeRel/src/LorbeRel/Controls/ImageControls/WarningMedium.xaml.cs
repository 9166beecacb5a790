/*
 * WPF user control whose appearance comes entirely from its markup; the code only loads it.
 */
using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for WarningMedium.xaml
    /// </summary>
    public partial class WarningMedium : UserControl
    {
        public WarningMedium()
        {
            InitializeComponent();
        }
    }
}
