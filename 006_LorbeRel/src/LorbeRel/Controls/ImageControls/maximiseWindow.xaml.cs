/*
 * Markup-drawn WPF graphic that lets callers set its colour by handing it a brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for MaximiseWindow.xaml
    /// </summary>
    public partial class maximiseWindow : UserControl
    {
        public maximiseWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Proxies the Fill of the markup element ColourPath, which exists only after the
        /// constructor's InitializeComponent call has run.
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
