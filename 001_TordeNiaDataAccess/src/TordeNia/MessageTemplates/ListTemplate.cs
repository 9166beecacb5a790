/*
 * Data holder for one listed message template: its identity, type, body text, and category id and
 * name.
 */
namespace TordeNia.Widget.MessageTemplates
{
  public class ListTemplate
  {
    public string id { get; set; }
    public string name { get; set; }
    public string type { get; set; }
    public string body { get; set; }
    public string categoryId { get; set; }
    public string categoryName { get; set; }
  }
}
