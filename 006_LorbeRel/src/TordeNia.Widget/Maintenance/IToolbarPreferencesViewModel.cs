/*
 * Toolbar preferences page with a single call to populate current settings.
 */
namespace TordeNia.Widget.Maintenance
{
	public interface IToolbarPreferencesViewModel
	{
		void PopulateCurrentSettings();
	}
}
