namespace TordeNia.Common
{
    public enum CALL_RESULT
    {
        ERROR_RESULT = -1,
        GOOD_RESULT = 0,
        TARGET_SYSTEM_NOT_STARTED = 1,
        NO_PATIENT_SELECTED = 3,
        PATIENT_STILL_IN_FOCUS = 4,
        DIFFERENT_PATIENT_IN_FOCUS = 5,
        PATIENT_NOT_FOUND = 6,
        ACCESS_DENIED = 7,
        PATIENT_ACCESS_DENIED = 8,
        UNABLE_TO_GET_SMS_SETTINGS = 9,
        UNABLE_TO_GET_LOCATION = 10,
        LOGIN_REQUIRED = 12,
        NO_SUPPLIER_ID = 13,
        UNABLE_TO_CONNECT_SYSTMONE = 14,
        SYSTMONE_PSEUDO_PATIENTID = 15,
        TARGET_IS_LOCKED = 16,
        EMIS_AUTO_LOGON_FAILED = 17,
        UNABLE_TO_CONNECT_DEMO = 18,
        TRY_AGAIN = 19,
        TARGET_IS_MINIMISED = 20,
        EMIS_SESSION_EXPIRED = 21,
        ERROR_BAD_REQUEST = 22,
        WRONG_CREDENTIALS = 23,
        WRONG_DATABASE = 24,
        NO_ATTACHMENTS = 25,
        CONNECTION_IS_DISPOSED = 26,
        MULTIPLE_INSTANCES_RUNNING = 27,
        CALL_SUCCEED_CACHED = 28,
        CALL_SYSTEM_ERROR = 29,
        CALL_FAILED_DATABASE = 30,
        STATE_NOT_FOUND = 40,
        STATE_NOT_VISIBLE = 41,
        STATE_INITIALIZING = 42,
        STATE_UNINITIALIZING = 43,
        STATE_STRUCTURE_CHANGED = 44,
        STATE_PATIENT_SELECT_STARTED = 45,
        STATE_PATIENT_SELECT_ENDED = 46,
        STATE_PATIENT_DETAILS_CALLED = 47,

        // other names the adapters and their callers give the same results
        SUCCESS = GOOD_RESULT,
        OK = GOOD_RESULT,
        CALL_SUCCEED = GOOD_RESULT
    }


    public enum ReadCodeVersion
    {
        ReadCodeV2_Emis = 2,   // EMIS Web
        ReadCodeV3_SystemOne = 3, // TPP SystmOne uses Read CodesV3
        SnoMed = 4
    }


    public enum ClinicalSystemConsent
    {
        ConsentGiven = 0,
        ConsentDeclined = 1,
        ConsentUnknown = 2
    }

}
