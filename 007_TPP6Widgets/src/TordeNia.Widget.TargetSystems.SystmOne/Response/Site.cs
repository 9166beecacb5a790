/*
 * Site element; only its ID child element is mapped.
 */
namespace TordeNia.Widget.TargetSystems.SystmOne.Response
{
    public class Site
    {
        public string ID { get; set; }
    }
}
