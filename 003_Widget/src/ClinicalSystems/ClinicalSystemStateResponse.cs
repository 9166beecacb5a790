/*
 * Wraps the result code of a call to a named clinical system and turns it into an availability
 * flag and a user-facing message. IsAvailable counts only fresh and cached success as available.
 * GetErrorMessage branches first on that flag and then on the exact code, building each text from
 * ClinicalSystemExceptionFactory with the system name and a ClinicalSystemState template.
 */
using TordeNia.Common;

namespace TordeNia.Widget.ClinicalSystems
{
    public readonly struct ClinicalSystemStateResponse
    {
        private readonly string _systemName;
        private readonly CALL_RESULT _result;

        public ClinicalSystemStateResponse(CALL_RESULT result, string systemName)
        {
            _systemName = systemName;
            _result = result;
        }
        public string SystemName => _systemName;
        public bool IsAvailable => _result == CALL_RESULT.CALL_SUCCEED || _result == CALL_RESULT.CALL_SUCCEED_CACHED;

        public string GetErrorMessage()
        {
            if (IsAvailable)
            {
                switch (_result)
                {
                    // A cached success still counts as available but returns a notice that the
                    // data came from cache, so a non-empty message here does not mean the call
                    // failed.
                    case CALL_RESULT.CALL_SUCCEED_CACHED:
                        return ClinicalSystemExceptionFactory.CreateCachedDataMessage(_systemName,ClinicalSystemState.CreateCachedDataMessage());
                    case CALL_RESULT.CALL_SUCCEED:
                        return string.Empty;
                    default:
                        return ClinicalSystemExceptionFactory.CreateErrorMessage(_systemName,
                            ClinicalSystemState.CreateErrorMessage());
                }
            }
            switch (_result)
            {
                case CALL_RESULT.CALL_SYSTEM_ERROR:
                    return ClinicalSystemExceptionFactory.CreateSystemUnavailableMessage(_systemName,
                        ClinicalSystemState.CreateSystemUnavailableMessage());
                // A database failure gets its own exception-style text, while CALL_SYSTEM_ERROR
                // and every other failing code share the system-unavailable text.
                case CALL_RESULT.CALL_FAILED_DATABASE:
                    return ClinicalSystemExceptionFactory.CreateSystemUnavailableExceptionMessage(_systemName,
                        ClinicalSystemState.CreateSystemUnavailableExceptionMessage());
                default:
                    return ClinicalSystemExceptionFactory.CreateSystemUnavailableMessage(_systemName,
                        ClinicalSystemState.CreateSystemUnavailableMessage());
            }
        }
        
        public CALL_RESULT GetErrorCode()
        {
            return _result;
        }

    }
}
