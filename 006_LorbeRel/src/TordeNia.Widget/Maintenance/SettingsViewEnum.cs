/*
 * Settings page filter: General (0, the default), Messaging and ShowHide.
 */
namespace TordeNia.Widget.Maintenance
{
    public enum SettingsFilter
    {
        General,
        Messaging,
        ShowHide
    }
}
