using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for Warning.xaml
    /// </summary>
    public partial class Warning : UserControl
    {
        public Warning()
        {
            // Loads Warning.xaml's content; nothing else in this class sets up the visuals.
            InitializeComponent();
        }
    }
}
