/*
 * Hosts the template import view's XAML layout and takes its view model from the caller as data
 * context.
 */
using System.Windows.Controls;
using TordeNia.Widget.Maintenance;

namespace TordeNia.Widget.BulkOps.TemplateImport;

public partial class TemplateImportView : UserControl
{
    public TemplateImportView()
    {
        InitializeComponent();
    }

    public void SetViewModel(ITemplateImportViewModel viewModel)
    {
        DataContext = viewModel;
    }
}
