/*
 * Code-behind for the toolbar preferences view; the constructor only loads its XAML-defined
 * layout.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.Maintenance
{
    /// <summary>
    /// Interaction logic for ToolbarPreferencesView.xaml
    /// </summary>
    public partial class ToolbarPreferencesView : UserControl
    {
        public ToolbarPreferencesView()
        {
            InitializeComponent();
        }
    }
}
