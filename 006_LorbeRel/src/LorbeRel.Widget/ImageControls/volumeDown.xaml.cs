/*
 * Code-behind for a single-path vector icon whose colour can be changed at runtime through
 * GraphicColour.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for volumeDown.xaml
    /// </summary>
    public partial class volumeDown : UserControl
    {
        public volumeDown()
        {
            // Creates the ColourPath field from the XAML, which GraphicColour needs before it is
            // used.
            InitializeComponent();
        }

        public Brush GraphicColour { get { return ColourPath.Fill; } set { ColourPath.Fill = value; } }
    }
}
