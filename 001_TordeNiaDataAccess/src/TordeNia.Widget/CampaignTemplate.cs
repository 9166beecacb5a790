/*
 * Plain data holder for one campaign template: name, group, type, message text and a
 * shouldReadCode flag.
 */
using TordeNia.DataAccess.MessageTemplates;

namespace TordeNia.Widget.MessageTemplates
{
    public class CampaignTemplate
    {
        public string name { get; set; }
        public string group { get; set; }
        public string type { get; set; }
        public string message { get; set; }
        public bool shouldReadCode { get; set; }
    }
}
