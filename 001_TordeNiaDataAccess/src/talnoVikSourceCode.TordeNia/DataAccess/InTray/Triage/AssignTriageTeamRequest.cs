/*
 * The JSON body naming a triage item and the team to assign it to.
 */
using Newtonsoft.Json;

namespace TordeNia.DataAccess.InTray.Triage
{
    public class AssignTriageTeamRequest
    {
        [JsonProperty("triageId")]
        public string TriageId { get; set; }

        [JsonProperty("teamId")]
        public string TeamId { get; set; }
    }
}
