/*
 * Code-behind that only loads the XAML for a selected additional code.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.MessageTemplates
{
    public partial class AdditionalCodeSelectedView : UserControl
    {
        public AdditionalCodeSelectedView()
        {
            InitializeComponent();
        }
    }
}
