/*
 * Plain data holder pairing an NHS number and location ID with a SYSTM_ONE_RESULT value.
 */
namespace TordeNia.Widget.TargetSystems.SystmOne
{
    public class SystmOneAPIResponse
    {
        public SystmOneAPIResponse() { }

        public string NHSNumber { get; set; }
        public string LocationID { get; set; }
        public SYSTM_ONE_RESULT CallResult { get; set; }
    }
}
