/*
 * Self-booking details read from snake_case JSON keys: appointment type and slot type as text,
 * plus a numeric slot type id.
 */
using TordeNia.DataAccess.Http;
using Newtonsoft.Json;

namespace TordeNia.DataAccess.InTray
{
    public class ConversationSelfbook
    {
        [JsonProperty("appointment_type")]
        public string AppointmentType { get; set; }

        [JsonProperty("slot_type")]
        public string SlotType { get; set; }

        [JsonProperty("slot_type_id")]
        public int SlotTypeId { get; set; }
    }
}
