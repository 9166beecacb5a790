/*
 * About page view model: installed version, last update as text, update text, update availability
 * and permission, an update command, and RefreshAsync.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace TordeNia.Widget.Maintenance
{
	public interface IAboutViewModel
	{
		string InstalledVersionNumber { get; }
		string LastUpdated { get; }
		string UpdateText { get; }
		bool IsUpdateAvailable { get; }
		bool CanUpdate { get; }

		ICommand UpdateCommand { get; }

		Task RefreshAsync();
	}
}
