/*
 * Describes one message attachment as read from JSON and exposes it through
 * IMessageAttachmentSource.
 */
using TordeNia.Widget.Common.Data;
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class AttachmentSource : IMessageAttachmentSource
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// A long holds sizes above the int range of about 2.1 billion bytes.
        /// </summary>
        [JsonProperty("fileSizeBytes")]
        public long FileSizeInBytes { get; set; }

        [JsonProperty("clinicalRecordStatus")]
        public string Status { get; set; }

        [JsonProperty("expired")]
        public bool IsExpired { get; set; }
    }
}
