/*
 * Two template category filters; AllTemplates, as the first member, is the enum's default value.
 */
namespace TordeNia.Widget.MessagingWindow
{
    public enum TemplateCategoryFilter
    {
        AllTemplates,
        Pqs
    }
}
