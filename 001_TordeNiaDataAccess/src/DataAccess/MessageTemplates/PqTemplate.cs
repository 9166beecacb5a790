/*
 * Template record for IMessageTemplate. The body comes from JSON "template" and canDemo from
 * "allow_demo"; both flags are nullable, so an absent value stays null.
 */
namespace TordeNia.DataAccess.MessageTemplates
{
    using Newtonsoft.Json;

    public class PqTemplate : IMessageTemplate
    {
        public PqTemplate()
        {
        }

        public int id { get; set; }

        public string name { get; set; }

        [JsonProperty("template")]
        public string body { get; set; }

        [JsonProperty("allow_demo")]
        public bool? canDemo { get; set; }

        public bool? canReply { get; set; }
    }
}
