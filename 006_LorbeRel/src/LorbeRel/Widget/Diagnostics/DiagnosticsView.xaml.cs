/*
 * Code-behind for a diagnostics user control. SetViewModel makes the given view model the data
 * context that its XAML bindings resolve against.
 */
using System.Windows.Controls;

namespace TordeNia.Widget.Diagnostics
{
    /// <summary>
    ///     Interaction logic for DiagnosticsView.xaml
    /// </summary>
    public partial class DiagnosticsView : UserControl
    {
        public DiagnosticsView()
        {
            InitializeComponent();
        }

        public void SetViewModel(IDiagnosticsViewModel viewModel)
        {
            DataContext = viewModel;
        }
    }
}
