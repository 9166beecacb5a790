using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.ImageControls
{
    /// <summary>
    /// Interaction logic for LoadMore.xaml
    /// </summary>
    public partial class LoadMore : UserControl
    {
        public LoadMore()
        {
            // Builds the visual tree from LoadMore.xaml; the control stays empty if this is
            // removed.
            InitializeComponent();
        }
    }
}
