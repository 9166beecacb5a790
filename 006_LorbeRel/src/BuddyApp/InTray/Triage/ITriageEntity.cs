namespace TordeNia.Widget.InTray.Triage
{
    /// <summary>
    /// An entry of the list a triage request is assigned from: a user or team (TriageEntity) or a heading (TriageEntityCategory).
    /// </summary>
    public interface ITriageEntity
    {
    }
}
