/*
 * WPF user control drawn in markup whose single graphic colour is exposed as a brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for muteMic.xaml
    /// </summary>
    public partial class muteMic : UserControl
    {
        public muteMic()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Delegates directly to ColourPath.Fill, so whichever brush is assigned here becomes that
        /// shape's fill.
        /// </summary>
        public Brush GraphicColour
        {
            get { return this.ColourPath.Fill; }
            set
            {
                this.ColourPath.Fill = value;
            }
        }
    }
}
