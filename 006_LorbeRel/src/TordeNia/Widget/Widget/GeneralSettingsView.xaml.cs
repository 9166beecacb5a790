using System.Windows.Controls;

namespace TordeNia.Widget.Maintenance
{
    /// <summary>
    /// Interaction logic for GeneralSettingsView.xaml
    /// </summary>
    public partial class GeneralSettingsView : UserControl
    {
        public GeneralSettingsView()
        {
            // Loads the XAML markup; named elements from it are null until this call runs.
            InitializeComponent();
        }
    }
}
