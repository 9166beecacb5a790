/*
 * Code-behind for a XAML control whose constructor just loads its markup.
 */
namespace TordeNia.Widget.ImageControls {
    public partial class delete2 {
        public delete2 () {
            InitializeComponent();
        }
    }
}
