/*
 * Same shape as ResponseTemplate: one Template plus the inherited status and error.
 */
using TordeNia.Widget.MessageTemplates;

namespace TordeNia.Widget.talnoVikApi
{
    public class GetTemplateResponse : Response
    {
        public Template Template { get; set; }
    }
}
