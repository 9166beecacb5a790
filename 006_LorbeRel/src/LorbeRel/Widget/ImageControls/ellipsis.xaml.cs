#pragma warning disable 1591

namespace TordeNia.Widget.ImageControls {
    public partial class ellipsis {
        /// <summary>
        /// InitializeComponent loads the XAML-defined content; without it this control renders
        /// empty.
        /// </summary>
        public ellipsis () {
            InitializeComponent();
        }
    }
}
