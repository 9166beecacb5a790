/*
 * Outcome codes that the demo manager reports, which callers translate into CALL_RESULT values.
 */
namespace TordeNia.Widget.TargetSystems.Demo
{
    public enum DEMO_RESULT
    {
        ERROR = -1,
        FAILED_TO_CONNECT = -2,
        SUCCESS = 1,
        NO_PATIENT_LOADED = 3,
        NO_ATTACHMENTS = 4
    }
}
