namespace TordeNia.Widget.InTray
{
    /// <summary>
    /// An entry of the in-tray's user and team search list: a category heading or a user or team.
    /// </summary>
    public interface IUserSearchItem
    {
    }
}
