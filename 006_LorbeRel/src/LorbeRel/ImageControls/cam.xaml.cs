/*
 * Code-behind for a single-path vector icon whose colour can be changed through GraphicColour.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for cam.xaml
    /// </summary>
    public partial class cam : UserControl
    {
        public cam()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads and writes ColourPath's Fill directly, so the control keeps no brush of its own.
        /// </summary>
        public Brush GraphicColour { get { return ColourPath.Fill; } set { ColourPath.Fill = value; } }
    }
}
