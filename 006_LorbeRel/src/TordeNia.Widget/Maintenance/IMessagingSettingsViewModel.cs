/*
 * Messaging settings page with a populate call and a CoerceChanges call.
 */
namespace TordeNia.Widget.Maintenance
{
	public interface IMessagingSettingsViewModel
	{
		void PopulateCurrentSettings();
		void CoerceChanges();
	}
}
