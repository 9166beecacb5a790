namespace TordeNia.Widget.Common.Data
{
    /// <summary>
    /// A conversation as its details view shows it: an in-tray conversation or a triage request.
    /// </summary>
    public interface IConversation
    {
    }
}
