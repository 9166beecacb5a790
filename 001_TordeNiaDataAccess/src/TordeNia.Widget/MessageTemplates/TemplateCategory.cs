/*
 * Plain record of a template category: numeric id, name, type and a count of templates.
 */
namespace TordeNia.Widget.MessageTemplates
{
    public class TemplateCategory
    {
        public int id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public int templateCount { get; set; }
    }
}
