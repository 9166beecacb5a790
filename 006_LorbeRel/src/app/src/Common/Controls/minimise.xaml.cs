using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.Themes
{
    /// <summary>
    /// Interaction logic for minimise.xaml
    /// </summary>
    public partial class minimise : UserControl
    {
        public minimise()
        {
            // Builds the visual tree declared in the XAML file.
            InitializeComponent();
        }
    }
}
