/*
 * WPF user control drawn in markup, offering one brush property to recolour its graphic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for normalWindow.xaml
    /// </summary>
    public partial class normalWindow : UserControl
    {
        public normalWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Forwards to the Fill of the named markup element ColourPath, which InitializeComponent
        /// connects during construction.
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
