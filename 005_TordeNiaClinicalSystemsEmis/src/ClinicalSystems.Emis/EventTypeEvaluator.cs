/*
 * Pairs an integer event identifier with an SMS consent flag, containing no logic.
 */
namespace TordeNia.Widget.TargetSystems.Emis
{
    internal class EventTypeEvaluator
    {
        public int EventID { get; set; }
        public bool SmsConsent { get; set; }
    }
}
