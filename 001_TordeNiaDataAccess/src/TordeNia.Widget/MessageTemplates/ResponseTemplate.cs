/*
 * Response wrapping a single Template beside the inherited status code and error.
 */
using TordeNia.Widget.talnoVikApi;

namespace TordeNia.Widget.MessageTemplates
{
    public class ResponseTemplate : Response
    {
        public Template Template { get; set; }
    }
}
