/*
 * Reply to a save-to-record request, giving the resulting message id from JSON "messageId".
 */
namespace TordeNia.DataAccess.Messaging
{
    using Newtonsoft.Json;

    public class SaveToPatientRecordResponse
    {
        public SaveToPatientRecordResponse()
        {
        }

        [JsonProperty("messageId")]
        public string MessageId { get; set; }
    }
}
