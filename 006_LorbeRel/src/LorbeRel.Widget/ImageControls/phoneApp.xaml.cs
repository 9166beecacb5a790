/*
 * Code-behind for a single-path vector icon whose colour can be changed through GraphicColour.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for phoneApp.xaml
    /// </summary>
    public partial class phoneApp : UserControl
    {
        public phoneApp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes straight through to ColourPath's Fill, with no separate copy of the brush.
        /// </summary>
        public Brush GraphicColour { get { return ColourPath.Fill; } set { ColourPath.Fill = value; } }
    }
}
