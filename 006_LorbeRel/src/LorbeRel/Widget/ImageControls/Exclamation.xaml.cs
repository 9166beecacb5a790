#pragma warning disable 1591

namespace TordeNia.Widget.ImageControls {
    /// <summary>
    /// Interaction logic for Exclamation.xaml
    /// </summary>
    public partial class Exclamation {
        /// <summary>
        /// InitializeComponent loads the XAML-defined content; without it this control renders
        /// empty.
        /// </summary>
        public Exclamation () {
            InitializeComponent();
        }
    }
}
