using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.Themes
{
    /// <summary>
    /// Interaction logic for close.xaml
    /// </summary>
    public partial class close : UserControl
    {
        public close()
        {
            InitializeComponent();
        }
    }
}
