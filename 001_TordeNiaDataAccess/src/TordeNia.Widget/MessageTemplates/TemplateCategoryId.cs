/*
 * Carries only a template category's numeric id as its own object.
 */
namespace TordeNia.Widget.MessageTemplates
{
    public class TemplateCategoryId
    {
        public int id { get; set; }
    }
}
