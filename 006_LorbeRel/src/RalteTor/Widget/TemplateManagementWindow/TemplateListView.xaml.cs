using System.Windows.Controls;

namespace TordeNia.Widget.MessageTemplates
{
    /// <summary>
    /// Interaction logic for TemplateListView.xaml
    /// </summary>
    public partial class TemplateListView : UserControl
    {
        public TemplateListView()
        {
            // Must run first so the XAML-defined elements exist before anything touches them.
            InitializeComponent();
        }
    }
}
