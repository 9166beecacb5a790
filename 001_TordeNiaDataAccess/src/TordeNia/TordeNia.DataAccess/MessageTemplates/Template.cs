/*
 * Message template record implementing ICustomMessageTemplate, with lowercase members that bind to
 * JSON keys of the same name.
 */
using Newtonsoft.Json;

namespace TordeNia.Widget.MessageTemplates
{
    public class Template : TordeNia.DataAccess.MessageTemplates.ICustomMessageTemplate
    {
        public int id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string body { get; set; }
        public int categoryId { get; set; }
        /// <summary>
        /// pqTemplateId and canReply are nullable, so a missing value stays null, unlike categoryId
        /// or includeSelfbook which default to 0 and false.
        /// </summary>
        public int? pqTemplateId { get; set; }
        public string categoryName { get; set; }
        public string code { get; set; }
        public string term { get; set; }
        public bool? canReply { get; set; }
        public bool includeSelfbook { get; set; }
        public string note { get; set; }
    }
}
