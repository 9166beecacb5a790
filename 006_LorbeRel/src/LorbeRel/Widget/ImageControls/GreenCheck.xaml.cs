/*
 * Code-behind for a XAML control; construction only calls InitializeComponent.
 */
namespace TordeNia.Widget.ImageControls {
    public partial class GreenCheck {
        public GreenCheck () {
            InitializeComponent();
        }
    }
}
