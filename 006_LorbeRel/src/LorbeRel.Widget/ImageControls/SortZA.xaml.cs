/*
 * Code-behind for a vector icon whose two paths take one shared brush, set through GraphicColour.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for SortZA.xaml
    /// </summary>
    public partial class SortZA : UserControl
    {
        public SortZA()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The setter paints both paths, while the getter reports only ColourPath1, so the two
        /// paths can differ if changed elsewhere.
        /// </summary>
        public Brush GraphicColour { get { return ColourPath1.Fill; } set { ColourPath1.Fill = value; ColourPath2.Fill = value; } }
    }
}
