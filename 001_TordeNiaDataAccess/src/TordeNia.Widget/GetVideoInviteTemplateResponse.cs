/*
 * Maps a video invite template from JSON into its editable and non-editable text parts.
 */
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.Video
{
    public class GetVideoInviteTemplateResponse
    {
        [JsonProperty("editable")]
        public string Editable { get; set; }

        [JsonProperty("nonEditable")]
        public string NonEditable { get; set; }
    }
}
