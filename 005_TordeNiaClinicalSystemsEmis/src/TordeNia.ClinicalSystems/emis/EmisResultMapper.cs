using System;
using TordeNia.Common;

namespace TordeNia.Widget.TargetSystems.Emis
{
    /// <summary>
    /// Reads the outcome of an EMIS Web partner API call as a call result.
    /// </summary>
    public class EmisResultMapper : IClinicalSystemResultMapper
    {
        public CALL_RESULT GetTargetSystemResult(string callKey, object outcome)
        {
            switch (Convert.ToInt32(outcome?.ToString()))
            {
                case EmisOutcomeCode.Succeeded:
                    return CALL_RESULT.SUCCESS;
                case EmisOutcomeCode.AccessDenied:
                    return CALL_RESULT.ACCESS_DENIED;
                default:
                    return CALL_RESULT.ERROR_RESULT;
            }
        }
    }
}
