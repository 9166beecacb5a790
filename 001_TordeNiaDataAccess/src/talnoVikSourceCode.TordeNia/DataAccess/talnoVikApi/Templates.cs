/*
 * Three template strings, for a reply, an attachment and both together, read from the JSON keys
 * reply, attachment and replyAndAttachment.
 */
using Newtonsoft.Json;

namespace TordeNia.DataAccess.talnoVikApi
{
    public class MessageAppendixTemplates
    {
        [JsonProperty("reply")]
        public string Reply { get; set; }

        [JsonProperty("attachment")]
        public string Attachment { get; set; }

        [JsonProperty("replyAndAttachment")]
        public string ReplyAndAttachment { get; set; }
    }
}
