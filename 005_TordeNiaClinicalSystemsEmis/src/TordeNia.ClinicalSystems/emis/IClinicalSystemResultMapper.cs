/*
 * Declares shared EMIS outcome values, an interface that turns a call key plus a raw outcome into
 * a `CALL_RESULT`, and one enum per EMIS call type. Because the mapper takes `outcome` as
 * `object`, implementations can be handed any of these enums or a plain integer.
 */
using TordeNia.Common;

namespace TordeNia.Widget.TargetSystems.Emis
{
    /// <summary>
    /// These integers line up with values in several enums below. For example, 1 equals
    /// `SUCCESSFUL` and `ACCESS_ALLOWED`, while 2 means `ACCESS_DENIED` in most enums but `EXPIRED`
    /// in `EMIS_LOGON_OUTCOME`.
    /// </summary>
    public static class EmisOutcomeCode
    {
        public const int TechnicalError = -1;
        public const int Succeeded = 1;
        public const int AccessDenied = 2;
    }

    public interface IClinicalSystemResultMapper
    {
        /// <summary>
        /// Since `outcome` is untyped, `callKey` is the only argument that can tell an
        /// implementation which enum or code set the value belongs to.
        /// </summary>
        CALL_RESULT GetTargetSystemResult(string callKey, object outcome);
    }

    public static class EmisWebEnums
    {
        public enum EMIS_LOGON_OUTCOME {
            TECHNICAL_ERROR=-1, 
            SUCCESSFUL=1, 
            EXPIRED=2, 
            UNSUCCESSFUL=3,
            INVALID_LOGIN_ID=4
        };

        /// <summary>
        /// Aliases share their number, so `Success` and `ACCESS_ALLOWED` are the same value. A
        /// switch cannot list both as separate cases, and formatting 1 may print either name.
        /// </summary>
        public enum EMIS_GET_MEDICALRECORD_OUTCOME {
            ACCESS_ALLOWED=1,
            ACCESS_DENIED=2,
            PATIENT_NOT_FOUND=3,
            Success=ACCESS_ALLOWED,
            NoMedicalRecord=PATIENT_NOT_FOUND
        };

        public enum EMIS_GET_ATTACHMENTS_OUTCOME{
            TECHNICAL_ERROR=-1,
            ACCESS_ALLOWED=1,
            ACCESS_DENIED=2,
            PATIENT_NOT_FOUND=3
        };

        /// <summary>
        /// `Unknown` is 0, the enum's default, so an unassigned `EMIS_OUTCOME` reads as `Unknown`.
        /// </summary>
        public enum EMIS_OUTCOME
        {
            REFER_TO_ERROR=-1, 
            SUCCESS=1,
            UNABLE_TO_CONNECT_SERVER=2,
            UNMATCHED_SUPPLIERID=3,
            AUTOLOGON_SUCCESSFUL=4,
            NO_SUPPLIER_ID=5,
            Unknown=0,
            Failure=REFER_TO_ERROR,
            Success=SUCCESS
        }

        public enum EMIS_GET_BASE64_ATTACHMENTDATA_OUTCOME
        {
            TECHNICAL_ERROR = -1,
            /// <summary>
            /// `ERROR` is 0, so a default-initialised value of this enum reads as `ERROR`.
            /// </summary>
            ERROR = 0,
            ACCESS_ALLOWED = 1,
            ACCESS_DENIED = 2,
            PATIENT_NOT_FOUND = 3
        };


        public enum EMIS_GET_CURRENT_USER_OUTCOME
        {
            TECHNICAL_ERROR=-1,
            ACCESS_ALLOWED=1,
            ACCESS_DENIED=2,
            NOT_LOGGED_IN=3,
            PATIENT_NOT_FOUND=4,
            OtherError=TECHNICAL_ERROR,
            Success=ACCESS_ALLOWED
        }

        public enum EMIS_GET_ORGANISATION_OUTCOME
        {
            OtherError=-1,
            Success=1
        }

        public enum EMIS_SWAP_PATIENT_OUTCOME
        {
            TECHNICAL_ERROR=-1, 
            ACCESS_ALLOWED=1, 
            ACCESS_DENIED=2, 
            NOT_LOGGED_IN=3, 
            PATIENT_NOT_FOUND=4,
            OtherError=TECHNICAL_ERROR,
            Success=ACCESS_ALLOWED
        }

        public enum EMIS_GET_PATIENTID_OUTCOME
        {
            TECHNICAL_ERROR=-1, 
            ACCESS_ALLOWED=1, 
            ACCESS_DENIED=2, 
            NO_ACTIVE_PATIENT=3, 
            SESSION_EXPIRED=4,
            Unknown=0,
            OtherError=TECHNICAL_ERROR,
            Success=ACCESS_ALLOWED,
            NoPatientSelected=NO_ACTIVE_PATIENT,
            /// <summary>
            /// Unlike the other aliases, `NoPatientSessions` is a separate value (5) rather than
            /// another name for an existing member.
            /// </summary>
            NoPatientSessions=5
        }

        public enum EMIS_GET_PATIENTDEMOGRAPHIC_OUTCOME
        {
            TECHNICAL_ERROR=-1, 
            ACCESS_ALLOWED=1, 
            ACCESS_DENIED=2, 
            PATIENT_NOT_FOUND=3
        }
    }

    public static class EmisXmlNameSpaces
    {
        /// <summary>
        /// XML namespace URI string for medical record documents, kept as a compile-time constant.
        /// </summary>
        public const string MedicalRecord = "http://www.e-mis.com/emisopen/MedicalRecord";
    }
}
