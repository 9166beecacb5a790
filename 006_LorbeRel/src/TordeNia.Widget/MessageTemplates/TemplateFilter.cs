/*
 * Template scopes; User, as the first member, is the enum's default value 0.
 */
namespace TordeNia.Widget.MessageTemplates
{
    public enum TemplateFilter
    {
        User,
        Practice,
        PQ,
        All
    }
}
