/*
 * Response carrying one TemplateCategory plus an xreason string beside the inherited status and
 * error.
 */
using TordeNia.Widget.talnoVikApi;

namespace TordeNia.Widget.MessageTemplates
{
    public class ResponseTemplateCategory : Response
    {
        public TemplateCategory TemplateCategory { get; set; }
        public string xreason { get; set; }
    }
}
