/*
 * Code-behind for a XAML control; the constructor only loads its markup.
 */
namespace TordeNia.Widget.ImageControls {
    public partial class AddPatient {
        public AddPatient() {
            InitializeComponent();
        }
    }
}
