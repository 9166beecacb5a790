/*
 * Code-behind for a single-path vector icon whose colour can be changed at runtime through
 * GraphicColour.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for noVideoCam.xaml
    /// </summary>
    public partial class noVideoCam : UserControl
    {
        public noVideoCam()
        {
            // Loads the XAML and assigns the named ColourPath field, so GraphicColour works only
            // after this call.
            InitializeComponent();
        }

        public Brush GraphicColour { get { return ColourPath.Fill; } set { ColourPath.Fill = value; } }
    }
}
