using System.Windows.Controls;

namespace TordeNia.Widget.Themes
{
    /// <summary>
    /// Interaction logic for maintenance.xaml
    /// </summary>
    public partial class maintenance : UserControl
    {
        public maintenance()
        {
            // Builds the visual tree declared in the XAML file.
            InitializeComponent();
        }
    }
}
