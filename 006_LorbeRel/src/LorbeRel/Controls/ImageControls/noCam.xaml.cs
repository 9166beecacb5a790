/*
 * Markup-drawn WPF graphic whose fill colour can be replaced by callers at run time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for noCam.xaml
    /// </summary>
    public partial class noCam : UserControl
    {
        public noCam()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets and sets ColourPath.Fill directly, with no copy or conversion of the brush in
        /// between.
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
