/*
 * Template import view model with a source string, a wait indicator and its message, a disabled
 * flag, and ClearDownPendingDataAsync, which returns a bool.
 */
using TordeNia.Widget.Common.ViewModels;
using System.ComponentModel;
using System.Threading.Tasks;

namespace TordeNia.Widget.Maintenance
{
	public interface ITemplateImportViewModel : IViewModel, INotifyPropertyChanged
	{
		string Source { get; set; }
		bool WaitVisible { get; set; }
		string WaitMessage { get; set; }
		bool IsDisabled { get;  }

		Task<bool> ClearDownPendingDataAsync();
	}
}
