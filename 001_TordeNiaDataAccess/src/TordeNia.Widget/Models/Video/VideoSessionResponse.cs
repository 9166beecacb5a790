/*
 * JSON reply from creating a video session that implements IVideoSession; the clinician_video_url
 * key fills PractitionerUrl and guest_video_url fills GuestUrl.
 */
using TordeNia.DataAccess.Video;
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.Video
{

    public class CreateVideoSessionReponse : IVideoSession
    {
        [JsonProperty("clinician_video_url")]
        public string PractitionerUrl { get; set; }

        [JsonProperty("guest_video_url")]
        public string GuestUrl { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
