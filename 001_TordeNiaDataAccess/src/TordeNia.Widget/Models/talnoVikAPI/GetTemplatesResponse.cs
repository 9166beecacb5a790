/*
 * Response carrying a list of Template objects plus the inherited status and error.
 */
using TordeNia.Widget.MessageTemplates;
using System.Collections.Generic;

namespace TordeNia.Widget.talnoVikApi
{
    public class GetTemplatesResponse : Response
    {
        public List<Template> Templates { get; set; }
    }
}
