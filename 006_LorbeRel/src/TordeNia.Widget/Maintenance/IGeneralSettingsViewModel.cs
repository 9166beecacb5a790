/*
 * General settings page that exposes the about view model and a populate call.
 */
namespace TordeNia.Widget.Maintenance
{
	public interface IGeneralSettingsViewModel
	{
		IAboutViewModel AboutViewModel { get; }
		void PopulateCurrentSettings();
	}
}
