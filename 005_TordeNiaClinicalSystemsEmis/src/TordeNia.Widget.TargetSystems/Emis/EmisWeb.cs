/*
 * Adapts EMIS Web to the widget through an EmisAPIManager made by the injected factory.
 * GetTargetSystem or IsTargetRunning connect through Initialise, which keeps the manager only when
 * EMIS Web reports success. Patient, filing and attachment calls all need that manager and report
 * not-started or false without it. Filing first checks that the requested patient is the one open
 * in EMIS Web. It then files the message record as XML and each attachment as a base64 document,
 * stopping at the first failure. ErrorInformation holds the detail of the latest failure. The
 * Task-returning method does its work synchronously.
 */
using System;
using System.IO;
using System.Security;
using System.Threading.Tasks;
using TordeNia.Common;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Patient;
using TordeNia.Widget.Manager;

namespace TordeNia.Widget.TargetSystems.Emis
{
    /// <summary>
    /// EMIS Web, reached in process through its partner API: follows the patient open in it, reads the patient's
    /// details and attachments from the medical record, and files messages and documents into it.
    /// </summary>
    public class EmisWeb : TargetApplicationBase, IClinicalSystemAdapter, IDisposable
    {
        /// <summary>
        /// The type sent with the message record. Documents use their file extension instead.
        /// </summary>
        private const string MedicalRecordFilingType = "xml";

        /// <summary>
        /// Called with the supplier token and address each time Initialise runs.
        /// </summary>
        private readonly Func<SecureString, string, EmisAPIManager> _emisApiManagerFactory;
        private readonly ISettingsProvider _settingsProvider;
        /// <summary>
        /// Null whenever not connected; Running is kept in step with it.
        /// </summary>
        private EmisAPIManager _emisApiManager;

        private string _clinicLicense;
        private int _port;
        private string _username;
        private SecureString _password;
        private string _practiceServer;
        private bool _useSsl;

        public EmisWeb(IBuddyLoggerFactory loggerFactory, ISettingsProvider settingsProvider,
            Func<SecureString, string, EmisAPIManager> emisApiManagerFactory)
            : base(ClinicalRecordsSystemType.Emis, loggerFactory.GetLoggerFor<EmisWeb>())
        {
            _settingsProvider = settingsProvider;
            _emisApiManagerFactory = emisApiManagerFactory;
        }

        public override string TargetSystem => "EMIS Web";

        /// <summary>
        /// Documents go in through FileDocument.
        /// </summary>
        public bool CanUploadFilesToClinicalRecord => true;

        #region Practice settings
        public void SetClinicLicense(string clinicLicense) => _clinicLicense = clinicLicense;

        /// <summary>
        /// Sets the base Address that Initialise passes to the manager factory.
        /// </summary>
        public void SetIpAddress(string ipAddress) => Address = ipAddress;

        public void AddPort(int port) => _port = port;

        /// <summary>The practice's ODS code, which names its EMIS Web database.</summary>
        public void AddOdsCode(string odsCode) => ODSCode = odsCode;

        public void SetUsername(string username) => _username = username;

        public void SetPassword(SecureString password) => _password = password;

        /// <summary>The supplier id EMIS Web knows this program by.</summary>
        public void AddSecurityToken(SecureString securityToken) => TargetAPIKey = securityToken;

        public void AddUrlEndpoints(string practiceServer) => _practiceServer = practiceServer;

        public void UseSsl() => _useSsl = true;

        /// <summary>
        /// A null key becomes an empty token. MakeReadOnly stops the SecureString being changed
        /// after it is handed out.
        /// </summary>
        public static SecureString CreateToken(string securityKey, string practiceCode)
        {
            var token = (securityKey ?? string.Empty).ToSecureString();
            token.MakeReadOnly();
            return token;
        }
        #endregion

        #region Connection
        /// <summary>
        /// Always reconnects, disposing any current manager, unlike IsTargetRunning.
        /// </summary>
        public CALL_RESULT GetTargetSystem()
        {
            return Initialise(ODSCode);
        }

        public CALL_RESULT IsTargetRunning(string database)
        {
            // An existing manager counts as running without asking EMIS Web; a connection is tried
            // only when there is none.
            return _emisApiManager != null ? CALL_RESULT.SUCCESS : Initialise(database);
        }

        public ClinicalSystemStateResponse GetSystemState()
        {
            // May connect as a side effect, through IsTargetRunning.
            return new ClinicalSystemStateResponse(IsTargetRunning(ODSCode), TargetSystem);
        }

        private CALL_RESULT Initialise(string database)
        {
            // Clears any earlier manager first, so a failed attempt leaves no stale connection and
            // Running false.
            Dispose();

            var emisApiManager = _emisApiManagerFactory(TargetAPIKey, Address);
            CALL_RESULT result;
            // Success and AUTOLOGON_SUCCESSFUL keep the manager. Every other outcome is mapped and
            // the manager disposed; for example UNMATCHED_SUPPLIERID gives NO_SUPPLIER_ID.
            switch (emisApiManager.InitializeWithID(database))
            {
                case EmisWebEnums.EMIS_OUTCOME.Success:
                case EmisWebEnums.EMIS_OUTCOME.AUTOLOGON_SUCCESSFUL:
                    _emisApiManager = emisApiManager;
                    Running = true;
                    return CALL_RESULT.SUCCESS;
                case EmisWebEnums.EMIS_OUTCOME.UNABLE_TO_CONNECT_SERVER:
                    result = CALL_RESULT.TARGET_SYSTEM_NOT_STARTED;
                    break;
                case EmisWebEnums.EMIS_OUTCOME.UNMATCHED_SUPPLIERID:
                case EmisWebEnums.EMIS_OUTCOME.NO_SUPPLIER_ID:
                    result = CALL_RESULT.NO_SUPPLIER_ID;
                    break;
                default:
                    result = CALL_RESULT.ERROR_RESULT;
                    break;
            }

            // Read from the manager before it is disposed below.
            ErrorInformation = emisApiManager.ErrorInformation;
            Logger.Error($"Could not connect to {TargetSystem}: {result} {ErrorInformation}");
            emisApiManager.Dispose();
            return result;
        }

        public void Dispose()
        {
            _emisApiManager?.Dispose();
            _emisApiManager = null;
            Running = false;
        }
        #endregion

        #region Patient
        public override CALL_RESULT GetTargetSystemPatientID(out string patientId)
        {
            // Stays empty on every non-success path.
            patientId = string.Empty;
            if (_emisApiManager == null)
            {
                return CALL_RESULT.TARGET_SYSTEM_NOT_STARTED;
            }

            switch (_emisApiManager.GetCurrentPatientID())
            {
                case EmisWebEnums.EMIS_GET_PATIENTID_OUTCOME.Success:
                    // Turned into a string because CheckCurrentPatient compares ids as strings.
                    patientId = _emisApiManager.PatientID.ToString();
                    return CALL_RESULT.SUCCESS;
                case EmisWebEnums.EMIS_GET_PATIENTID_OUTCOME.NoPatientSelected:
                case EmisWebEnums.EMIS_GET_PATIENTID_OUTCOME.NoPatientSessions:
                    return CALL_RESULT.NO_PATIENT_SELECTED;
                case EmisWebEnums.EMIS_GET_PATIENTID_OUTCOME.ACCESS_DENIED:
                    return CALL_RESULT.PATIENT_ACCESS_DENIED;
                case EmisWebEnums.EMIS_GET_PATIENTID_OUTCOME.SESSION_EXPIRED:
                    return CALL_RESULT.EMIS_SESSION_EXPIRED;
                default:
                    // Only unrecognised outcomes copy the manager's error detail.
                    ErrorInformation = _emisApiManager.ErrorInformation;
                    return CALL_RESULT.ERROR_RESULT;
            }
        }

        public override string GetClinicalSystemIdForPatient(PatientUpdate patient)
        {
            // EMIS Web knows a patient by ClinicalSystemPatientId. A null patient or id gives
            // empty.
            return patient?.ClinicalSystemPatientId ?? string.Empty;
        }

        public GetTargetSystemPatientDetailsResult GetTargetSystemPatientDetails(string patientId)
        {
            // Starts as not-started so the early return needs nothing more.
            var result = new GetTargetSystemPatientDetailsResult { callresult = CALL_RESULT.TARGET_SYSTEM_NOT_STARTED };
            if (_emisApiManager == null)
            {
                return result;
            }

            var record = _emisApiManager.GetPatientMedicalRecord(patientId);
            // The call result and error are copied whatever the outcome; the patient is filled in
            // only on success.
            result.callresult = record.CallResult;
            result.ErrorMessage = record.ErrorInformation;
            if (record.CallResult == CALL_RESULT.SUCCESS)
            {
                var registration = record.patientType.Registration;
                result.patient = new PatientUpdate
                {
                    ClinicalSystemPatientId = patientId,
                    Title = registration.Title,
                    FirstName = registration.FirstNames,
                    LastName = registration.FamilyName,
                    DateOfBirth = registration.DateOfBirth,
                    Gender = registration.Sex,
                    NhsNumber = registration.NhsNumber,
                    MobileNumber = registration.Mobile,
                    Email = registration.Email
                };
                // Mirrors ClinicalSystemPatientId, so both names callers read the id by hold the
                // same value.
                result.patient.ClinicalSystemId = GetClinicalSystemIdForPatient(result.patient);
            }

            return result;
        }

        public bool ShowPatientInClinicalSystem(string patientId)
        {
            // patientId must be numeric, or Convert.ToInt32 throws FormatException; a null id
            // becomes 0. When not connected, gives false without trying.
            return _emisApiManager != null && _emisApiManager.SwapPatient(Convert.ToInt32(patientId)).IsSuccess;
        }
        #endregion

        #region Filing
        /// <summary>
        /// Throws so callers can stop before building a request when not connected.
        /// </summary>
        public void AssertCanAddClinicalRecord()
        {
            if (_emisApiManager == null)
            {
                throw new InvalidOperationException($"{TargetSystem} is not connected");
            }
        }

        public Task<bool> TryAddToClinicalRecordAsync(ClinicalSystemUpdateRequest request)
        {
            var patientId = request.PatientClinicalSystemId;
            // This check also covers "not connected", since GetTargetSystemPatientID returns
            // TARGET_SYSTEM_NOT_STARTED then. So _emisApiManager is non-null below.
            if (CheckCurrentPatient(patientId) != CALL_RESULT.SUCCESS)
            {
                return Task.FromResult(false);
            }

            // The current user and organisation go into the filed record. If either is missing,
            // the method stops before anything is filed.
            var user = _emisApiManager.GetCurrentUser();
            var organisation = _emisApiManager.GetOrganisation();
            if (user.User == null || organisation.Organisation == null)
            {
                ErrorInformation = $"{TargetSystem} gave no current user or organisation: {user.Outcome}, {organisation.Outcome}";
                return Task.FromResult(false);
            }

            // CodingDetails comes from the base class and supplies the read codes for the message
            // kind.
            var record = new FilingRequestFactory(request, organisation.Organisation, user.User, _settingsProvider, CodingDetails).Get();
            var response = FileToRecord(patientId, record, MedicalRecordFilingType, request.MessageId);
            // Attachments are filed only after the record succeeds. After any failure the rest are
            // skipped and the failure is kept. For example: record filed, first attachment fails,
            // second skipped, result false, with the record still filed.
            foreach (var attachment in request.HasAttachments ? request.Attachments : new AttachmentUploadRecord[0])
            {
                if (response.callresult == CALL_RESULT.SUCCESS)
                {
                    response = FileDocument(patientId, attachment.FullPath);
                }
            }

            // Everything above ran synchronously on the caller's thread.
            return Task.FromResult(response.callresult == CALL_RESULT.SUCCESS);
        }

        public TargetResponse SaveAttachmentToClinicalSystem(string attachmentFile, PatientUpdate patient)
        {
            // The patient's id must match the patient open in EMIS Web.
            var patientId = GetClinicalSystemIdForPatient(patient);
            var result = CheckCurrentPatient(patientId);

            // On a failed check, the message CheckCurrentPatient set is returned as the error.
            return result == CALL_RESULT.SUCCESS
                ? FileDocument(patientId, attachmentFile)
                : new TargetResponse { callresult = result, ErrorMessage = ErrorInformation };
        }

        /// <summary>
        /// EMIS Web files into the record open in it: that must be the given patient's.
        /// </summary>
        private CALL_RESULT CheckCurrentPatient(string patientId)
        {
            var result = GetTargetSystemPatientID(out var currentPatientId);
            // Ordinal string comparison, so for example "0123" and "123" count as different
            // patients.
            if (result == CALL_RESULT.SUCCESS && currentPatientId != patientId)
            {
                result = CALL_RESULT.DIFFERENT_PATIENT_IN_FOCUS;
            }

            // Any failure, including no patient open or not connected, records the reason.
            if (result != CALL_RESULT.SUCCESS)
            {
                ErrorInformation = $"Patient {patientId} is not open in {TargetSystem}: {result}";
            }

            return result;
        }

        private TargetResponse FileDocument(string patientId, string path)
        {
            // Reads the whole file into memory as base64. The type is the extension without its
            // dot: "C:\docs\letter.pdf" gives type "pdf" and name "letter.pdf". A missing file
            // throws from File.ReadAllBytes.
            return FileToRecord(patientId, Convert.ToBase64String(File.ReadAllBytes(path)), Path.GetExtension(path).TrimStart('.'),
                Path.GetFileName(path));
        }

        private TargetResponse FileToRecord(string patientId, string data, string type, string name)
        {
            // Records and logs any failure here, so callers only check callresult.
            var response = _emisApiManager.FileToClinicalRecord(new EmisFilingRequest { PatientId = patientId, Data = data, Type = type, Name = name });
            if (response.callresult != CALL_RESULT.SUCCESS)
            {
                ErrorInformation = response.ErrorMessage;
                Logger.Error($"{TargetSystem} did not file {name} for patient {patientId}: {response.callresult} {response.ErrorMessage}");
            }

            return response;
        }
        #endregion

        #region Attachments
        /// <summary>
        /// patientId is parsed as an int; when not connected, returns TARGET_SYSTEM_NOT_STARTED
        /// without calling EMIS Web.
        /// </summary>
        public GetAttachmentsResponse GetPatientAttachments(string patientId)
        {
            return _emisApiManager == null
                ? new GetAttachmentsResponse { callresult = CALL_RESULT.TARGET_SYSTEM_NOT_STARTED }
                : _emisApiManager.GetAttachments(Convert.ToInt32(patientId));
        }

        /// <summary>
        /// Same rules as above; documentUid and writeToPath are passed through to the manager
        /// unchanged.
        /// </summary>
        public GetDocumentResponse GetPatientAttachment(string patientId, string documentUid, string writeToPath)
        {
            return _emisApiManager == null
                ? new GetDocumentResponse { CallResult = CALL_RESULT.TARGET_SYSTEM_NOT_STARTED }
                : _emisApiManager.GetAttachment(Convert.ToInt32(patientId), documentUid, writeToPath);
        }
        #endregion
    }
}
