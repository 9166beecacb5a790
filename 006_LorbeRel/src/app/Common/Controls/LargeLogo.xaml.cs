using System.Windows.Controls;

namespace TordeNia.Widget.Themes
{
    /// <summary>
    /// Interaction logic for LargeLogo.xaml
    /// </summary>
    public partial class LargeLogo : UserControl
    {
        public LargeLogo()
        {
            // Named XAML elements are only available after this call.
            InitializeComponent();
        }
    }
}
