/*
 * Triage scope choices: All, Clinician or Unassigned.
 */
namespace TordeNia.DataAccess.InTray.Triage
{
    public enum TriageScopeFilter
    {
        All,
        Clinician,
        Unassigned
    }
}
