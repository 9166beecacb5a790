/*
 * Links an event UID and a record state to a nested DocumentIdentity.
 */
namespace TordeNia.Widget.TargetSystems.SystmOne
{
    public class DocumentResponse
    {
        public string EventUID { get; set; }
        public string RecordState   {get;set;}
        public DocumentIdentity Identity { get; set; }


    }

}
