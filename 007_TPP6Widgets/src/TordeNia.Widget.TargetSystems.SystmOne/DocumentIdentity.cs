/*
 * Holds a document's NHS number and strategic reporting identifier as unchecked strings.
 */
namespace TordeNia.Widget.TargetSystems.SystmOne
{
    public class DocumentIdentity
    {
        public string NHSNumber { get; set; }
        public string StrategicReportingIdentifier { get; set; }


    }

}
