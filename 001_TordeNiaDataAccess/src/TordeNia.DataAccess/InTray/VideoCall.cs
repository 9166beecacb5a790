/*
 * Holds the two video call links, one for the guest and one for the clinician, read from
 * snake_case JSON keys.
 */
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class VideoCall
    {
        [JsonProperty("guest_video_url")]
        public string GuestUrl { get; set; }

        [JsonProperty("clinician_video_url")]
        public string PractitionerUrl { get; set; }
    }
}
