using TordeNia.DataAccess.ReferenceData;

namespace TordeNia.DataAccess.InTray.Triage
{
    /// <summary>
    /// The users and teams a triage request can be assigned to.
    /// </summary>
    public class TriageUsersAndTeams : UsersAndTeamsResponse
    {
    }
}
