/*
 * Named category entry whose template list is always reported as hidden.
 */
namespace TordeNia.Widget.InTray.Triage
{
    public class TriageEntityCategory : ITriageEntity
    {
        public string CategoryName { get; set; }
        public bool IsTemplateListVisible => false;
    }
}
