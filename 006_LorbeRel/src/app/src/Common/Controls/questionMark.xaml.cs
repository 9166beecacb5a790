using System.Windows;
using System.Windows.Controls;

namespace TordeNia.Widget.Themes
{
    /// <summary>
    /// Interaction logic for questionMark.xaml
    /// </summary>
    public partial class questionMark : UserControl
    {
        public questionMark()
        {
            // Builds the visual tree declared in the XAML file.
            InitializeComponent();
        }
    }
}
