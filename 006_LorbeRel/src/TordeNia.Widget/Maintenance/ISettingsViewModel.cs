/*
 * Settings host that holds the selected SettingsFilter page and has a CoerceChanges call.
 */
namespace TordeNia.Widget.Maintenance
{
	public interface ISettingsViewModel
	{
        SettingsFilter SettingsFilter { get; set; }
        void CoerceChanges();
    }
}
