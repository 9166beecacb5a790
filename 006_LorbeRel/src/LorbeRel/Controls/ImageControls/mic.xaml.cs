/*
 * Markup-drawn WPF graphic made of two filled elements that share one colour setting.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for mic.xaml
    /// </summary>
    public partial class mic : UserControl
    {
        public mic()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The setter paints ColourPath1 and ColourPath2 with the same brush, but the getter
        /// returns only ColourPath1's fill, which matches the other while this setter is the only
        /// thing changing them.
        /// </summary>
        public Brush GraphicColour
        {
            get { return this.ColourPath1.Fill; }
            set
            {
                this.ColourPath1.Fill = value;
                this.ColourPath2.Fill = value;
            }
        }
    }
}
