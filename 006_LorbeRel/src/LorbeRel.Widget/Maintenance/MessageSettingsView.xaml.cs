/*
 * Code-behind for a user control whose constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.Maintenance
{
    public partial class MessageSettingsView : UserControl
    {
        public MessageSettingsView()
        {
            InitializeComponent();
        }
    }
}
