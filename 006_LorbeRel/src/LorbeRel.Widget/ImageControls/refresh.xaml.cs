using System.Windows.Controls;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for refresh.xaml
    /// </summary>
    public partial class refresh : UserControl
    {
        public refresh()
        {
            // Loads the graphic; its colours stay as the XAML defines them.
            InitializeComponent();
        }
    }
}
