/*
 * Markup-drawn WPF graphic whose colour callers can swap at run time through one brush property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for delete.xaml
    /// </summary>
    public partial class delete : UserControl
    {
        public delete()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes straight through to ColourPath.Fill, a named element that InitializeComponent
        /// wires up from the markup.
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
