namespace TordeNia.Widget.InTray
{
    /// <summary>
    /// The in-tray's view, shown in the window its view model creates.
    /// </summary>
    public interface IInboxView
    {
    }
}
