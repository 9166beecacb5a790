using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.Themes
{
    /// <summary>
    /// Interaction logic for pin.xaml
    /// </summary>
    public partial class pin : UserControl
    {
        public pin()
        {
            // Builds the visual tree declared in the XAML file.
            InitializeComponent();
        }
    }
}
