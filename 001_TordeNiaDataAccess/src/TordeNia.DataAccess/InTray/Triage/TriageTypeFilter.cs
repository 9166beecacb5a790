/*
 * Triage type choices. All is value zero, so an unset field defaults to All.
 */
using System;

namespace TordeNia.DataAccess.InTray.Triage
{
    [Serializable]
    public enum TriageTypeFilter
    {
        All,
        Admin,
        Medical,
        Prescription,
        Unknown
    }
}
