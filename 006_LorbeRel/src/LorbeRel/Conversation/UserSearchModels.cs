/*
 * Search result kinds sharing IUserSearchItem: a category heading that never shows a template
 * list, and a user or team entry.
 */
namespace TordeNia.Widget.InTray
{
    public class UserCategory : IUserSearchItem
    {
        public bool IsTemplateListVisible => false;
        public string CategoryName { get; set; }
    }
    public class UserItem : IUserSearchItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsTeam { get; set; }
    }
}
