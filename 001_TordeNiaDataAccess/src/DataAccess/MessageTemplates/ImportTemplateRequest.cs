/*
 * Carries one template to import. Only type has an explicit JSON name; the other properties
 * serialize under their own lower-camel property names by Newtonsoft's default.
 */
namespace TordeNia.DataAccess.MessageTemplates
{
    using Newtonsoft.Json;

    public class ImportTemplateRequest
    {
        public ImportTemplateRequest()
        {
        }

        public string name { get; set; } // name

        [JsonProperty("type")]
        public string type { get; set; }

        public string body { get; set; } // body

        public int categoryId { get; set; } // category id

        public string categoryName { get; set; }

        public string code { get; set; } // code

        public string term { get; set; } // term

        public bool canReply { get; set; }

        public string note { get; set; }

        public bool isBatch { get; set; }
    }
}
