using System.Windows.Controls;

namespace TordeNia.Widget.BulkOps.TemplateImport;

public partial class TemplateImportView : UserControl
{
    public TemplateImportView()
    {
        InitializeComponent();
    }
}
