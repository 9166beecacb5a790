/*
 * Marks the diagnostics view model as a view model with no members of its own.
 */
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.Diagnostics
{
    public interface IDiagnosticsViewModel : IViewModel
    {
    }
}
