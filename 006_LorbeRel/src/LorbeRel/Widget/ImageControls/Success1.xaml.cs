/*
 * Code-behind for a XAML control whose constructor just loads its markup.
 */
namespace TordeNia.Widget.ImageControls {
    public partial class Success1 {
        public Success1 () {
            InitializeComponent();
        }
    }
}
