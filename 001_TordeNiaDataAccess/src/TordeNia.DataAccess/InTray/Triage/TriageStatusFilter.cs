/*
 * Triage status choices: Open, Done or Archived.
 */
namespace TordeNia.DataAccess.InTray.Triage
{
    public enum TriageStatusFilter
    {
        Open,
        Done,
        Archived
    }
}
