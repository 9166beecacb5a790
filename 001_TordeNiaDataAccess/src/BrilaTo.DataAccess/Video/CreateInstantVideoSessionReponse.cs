/*
 * Holds the clinician and guest video URLs of a new session, mapped from snake_case JSON names
 * through Newtonsoft attributes.
 */
using Newtonsoft.Json;

namespace TordeNia.DataAccess.Video
{
    public class CreateInstantVideoSessionReponse: IVideoSession
    {
        [JsonProperty("clinician_video_url")] public string PractitionerUrl { get; set; }

        [JsonProperty("guest_video_url")]  public string GuestUrl { get; set; }

    }
}
