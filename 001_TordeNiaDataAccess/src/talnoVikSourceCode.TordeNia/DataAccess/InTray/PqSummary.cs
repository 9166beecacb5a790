namespace TordeNia.DataAccess.InTray
{
    /// <summary>
    /// The questionnaire of an in-tray list item ("pq"); the list only shows whether there is one.
    /// </summary>
    public class PqSummary
    {
    }
}
