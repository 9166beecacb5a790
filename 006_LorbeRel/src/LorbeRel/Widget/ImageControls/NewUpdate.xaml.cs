#pragma warning disable 1591

namespace TordeNia.Widget.ImageControls {
    public partial class NewUpdate {
        /// <summary>
        /// InitializeComponent loads the XAML-defined content; without it this control renders
        /// empty.
        /// </summary>
        public NewUpdate () {
            InitializeComponent();
        }
    }
}
