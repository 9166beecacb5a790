using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for Info.xaml
    /// </summary>
    public partial class Info : UserControl
    {
        public Info()
        {
            // Loads the elements declared in Info.xaml; without this call the control shows
            // nothing.
            InitializeComponent();
        }
    }
}
