/*
 * The JSON body naming a triage item and the user to assign it to.
 */
using Newtonsoft.Json;

namespace TordeNia.DataAccess.InTray.Triage
{
    public class AssignTriageUserRequest
    {
        [JsonProperty("triageId")]
        public string TriageId { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }
    }
}
