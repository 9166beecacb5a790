/*
 * A WPF user control that exposes the fill brush of the ColourPath element from its XAML as a
 * property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.Themes {
    public partial class VideoCamera : UserControl {
        public VideoCamera() {
            // Must run first, since it assigns ColourPath, which GraphicColour uses.
            InitializeComponent();
        }

        public Brush GraphicColour {
            get { return ColourPath.Fill; }
            set { ColourPath.Fill = value; }
        }
    }
}
