/*
 * Payload for a patient record: identity numbers, demographics and the clinical event list.
 */
namespace TordeNia.Widget.TargetSystems.SystmOne.Response
{
    public class GetPatientRecordResponse : Response
    {
        public Identity Identity { get; set; }

        public Demographics Demographics { get; set; }

        public Clinical Clinical { get; set; }
    }
}
