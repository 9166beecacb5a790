/*
 * WPF user control drawn in markup, with a single property for recolouring its shape.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for hangUp.xaml
    /// </summary>
    public partial class hangUp : UserControl
    {
        public hangUp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reading or writing goes directly to ColourPath.Fill, so the new brush repaints that
        /// element as soon as it is assigned.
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
