/*
 * Payload after an update: identity plus the EventUID element's value.
 */
namespace TordeNia.Widget.TargetSystems.SystmOne.Response
{
    public class UpdatePatientRecordResponse : Response
    {
        public Identity Identity { get; set; }

        public string EventUID { get; set; }
    }
}
