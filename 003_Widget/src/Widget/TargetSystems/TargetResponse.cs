/*
 * Minimal response carrying only a call result and an error message.
 */
using TordeNia.Common;

namespace TordeNia.Widget.TargetSystems
{
    public class TargetResponse
    {
        public TargetResponse(){}
        public CALL_RESULT callresult { get; set; }
        public string ErrorMessage{ get; set; }

    }
}
