/*
 * Response carrying a list of template categories beside the inherited status code and error.
 */
using TordeNia.Widget.MessageTemplates;
using System.Collections.Generic;

namespace TordeNia.Widget.talnoVikApi
{
    public class GetTemplateCategoriesResponse : Response
    {
        public List<TemplateCategory> TemplateCategories { get; set; }
    }
}
