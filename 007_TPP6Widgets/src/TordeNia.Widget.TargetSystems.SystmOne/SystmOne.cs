/*
 * Connects the widget manager to SystmOne by wrapping each call in a client integration request
 * that the injected client sends to the configured address and port. Practice settings fill the
 * fields and base-class properties that requests and filing read (API key, ODS code, address); the
 * client gets the server again each time the address or port changes. Every call to SystmOne goes
 * through Send, which builds the request with the current key and, when the client reports an
 * exception, logs it and clears Running. GetTargetSystem sets Running, and
 * AssertCanAddClinicalRecord checks it before filing. A successful filing stores the returned
 * event id as a pending operation in the session repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Manager;
using TordeNia.Widget.Patient;
using TordeNia.Widget.TargetSystems.SystmOne.Request;
using TordeNia.Widget.TargetSystems.SystmOne.Response;
using TordeNia.Widget.TargetSystems.SystmOne.Session;
using RecordAttachment = TordeNia.Widget.TargetSystems.SystmOne.Request.Attachment;
using RequestIdentity = TordeNia.Widget.TargetSystems.SystmOne.Request.Identity;

namespace TordeNia.Widget.TargetSystems.SystmOne
{
    /// <summary>
    /// TPP SystmOne, reached through its client integration service: follows the patient open in it (by NHS number),
    /// reads the patient's details and attachments from the record, and files messages and documents into it. Each
    /// filed event is kept as a pending filing operation until the SystmOne attendant finds it saved.
    /// </summary>
    public class SystmOne : TargetApplicationBase, IClinicalSystemAdapter, IDisposable
    {
        public const string ApplicationVersion = "3.22.3642.0";
        /// <summary>
        /// Flag values that SystmOne's request fields take; LoggedOnUserOnly, LeaveRecordOpen and
        /// the Filter parts are set with them.
        /// </summary>
        private const string Yes = "Y";
        private const string No = "N";
        /// <summary>
        /// Scheme sent with each filing code that GetFilingCode builds.
        /// </summary>
        private const string CodeScheme = "CTV3";

        private readonly ISystmOneClient _systmOneClient;
        private readonly ISystmOneSessionRepository _sessionRepository;

        private string _clinicLicense;
        private string _app;
        private string _consumerKey;
        private string _siteNumber;
        private string _userInPatientApp;
        /// <summary>
        /// Starts at the default server port until AddPort replaces it.
        /// </summary>
        private int _port = Constants.SERVER_PORT;
        private string _endpoint;

        /// <summary>
        /// Only stores the client and session repository; this constructor sends nothing.
        /// </summary>
        public SystmOne(IBuddyLoggerFactory loggerFactory, ISystmOneClient systmOneClient, ISystmOneSessionRepository sessionRepository)
            : base(ClinicalRecordsSystemType.SystmOne, loggerFactory.GetLoggerFor<SystmOne>())
        {
            _systmOneClient = systmOneClient;
            _sessionRepository = sessionRepository;
        }

        public override string TargetSystem => "SystmOne";

        public bool CanUploadFilesToClinicalRecord => true;

        /// <summary>The practice's site number in SystmOne, as the last connection reported it.</summary>
        public string SiteNumber => _siteNumber;

        #region Practice settings
        public void SetClinicLicense(string clinicLicense) => _clinicLicense = clinicLicense;

        public void AddApp(string app) => _app = app;

        /// <summary>The API key SystmOne knows this program by.</summary>
        public void AddSupplierKey(string supplierKey) => TargetAPIKey = CreateKey(supplierKey);

        public void AddConsumerKey(string consumerKey) => _consumerKey = consumerKey;

        /// <summary>The practice's ODS code.</summary>
        public void AddPracticeCode(string practiceCode) => ODSCode = practiceCode;

        public void AddSiteNumber(string siteNumber) => _siteNumber = siteNumber;

        public void AddUserInPatientApp(string userInPatientApp) => _userInPatientApp = userInPatientApp;

        /// <summary>
        /// Both this and AddPort pass address and port together, so the client gets the pair as
        /// last set, whichever is called first.
        /// </summary>
        public void AddIpAddress(string ipAddress)
        {
            Address = ipAddress;
            _systmOneClient.SetServer(Address, _port);
        }

        public void AddPort(int port)
        {
            _port = port;
            _systmOneClient.SetServer(Address, _port);
        }

        public void AddUrlEndpoints(string endpoint) => _endpoint = endpoint;

        /// <summary>
        /// Wraps the key in a read-only SecureString; a null key becomes an empty one, so
        /// TargetAPIKey is never null after AddSupplierKey.
        /// </summary>
        private static SecureString CreateKey(string key)
        {
            var secureKey = (key ?? string.Empty).ToSecureString();
            secureKey.MakeReadOnly();
            return secureKey;
        }
        #endregion

        #region Connection
        /// <summary>
        /// Asks for the organisation metadata of the logged-on user as a connectivity check: a null
        /// reply or any error message leaves Running false. On success the site id in the reply
        /// replaces the stored site number, and a reply without a site keeps the one from
        /// AddSiteNumber.
        /// </summary>
        public CALL_RESULT GetTargetSystem()
        {
            var response = Send<GetOrganisationMetaDataParameters, GetOrganisationMetaDataResponse>(SystmOneFunctions.GetOrganisationMetaData,
                new GetOrganisationMetaDataParameters { LoggedOnUserOnly = Yes });
            Running = response != null && string.IsNullOrEmpty(response.ErrorMessage);
            if (!Running)
            {
                return CALL_RESULT.UNABLE_TO_CONNECT_SYSTMONE;
            }

            _siteNumber = response.Site?.ID ?? _siteNumber;
            return CALL_RESULT.SUCCESS;
        }

        /// <summary>
        /// The database argument is ignored, and each check makes a fresh round trip.
        /// </summary>
        public CALL_RESULT IsTargetRunning(string database)
        {
            return GetTargetSystem();
        }

        public ClinicalSystemStateResponse GetSystemState()
        {
            // ODSCode is passed only because IsTargetRunning takes an argument; that method does
            // not use it.
            return new ClinicalSystemStateResponse(IsTargetRunning(ODSCode), TargetSystem);
        }

        /// <summary>
        /// Only clears Running; nothing else is released here.
        /// </summary>
        public void Dispose()
        {
            Running = false;
        }
        #endregion

        #region Patient
        /// <summary>
        /// Reads the patient currently open in SystmOne. An NHS number is returned whenever one is
        /// present. With only a pseudo number the result is SYSTMONE_PSEUDO_PATIENTID and patientId
        /// stays empty, and with neither it is NO_PATIENT_SELECTED. patientId is set to empty
        /// first, so each early return leaves it defined.
        /// </summary>
        public override CALL_RESULT GetTargetSystemPatientID(out string patientId)
        {
            patientId = string.Empty;
            var response = Send<GetCurrentActivityParameters, GetCurrentActivityResponse>(SystmOneFunctions.GetCurrentActivity,
                new GetCurrentActivityParameters());
            if (response == null)
            {
                return CALL_RESULT.UNABLE_TO_CONNECT_SYSTMONE;
            }

            if (!string.IsNullOrEmpty(response.ErrorMessage))
            {
                return CALL_RESULT.SYSTEM_REPORTED_ERROR;
            }

            if (!string.IsNullOrEmpty(response.Identity?.NHSNumber))
            {
                patientId = response.Identity.NHSNumber;
                return CALL_RESULT.SUCCESS;
            }

            return string.IsNullOrEmpty(response.Identity?.PseudoNumber) ? CALL_RESULT.NO_PATIENT_SELECTED : CALL_RESULT.SYSTMONE_PSEUDO_PATIENTID;
        }

        /// <summary>
        /// SystmOne records are keyed by NHS number, so that number is the clinical system id; a
        /// null patient or number gives an empty string.
        /// </summary>
        public override string GetClinicalSystemIdForPatient(PatientUpdate patient)
        {
            return patient?.NhsNumber ?? string.Empty;
        }

        /// <summary>
        /// Fetches demographics only (attachments: false selects the Demographics filter in
        /// GetPatientRecord) and maps them to a PatientUpdate; any result other than success
        /// returns with patient unset.
        /// </summary>
        public GetTargetSystemPatientDetailsResult GetTargetSystemPatientDetails(string patientId)
        {
            var result = new GetTargetSystemPatientDetailsResult();
            var response = GetPatientRecord(patientId, attachments: false);
            result.callresult = ToCallResult(response);
            result.ErrorMessage = response?.ErrorMessage;
            if (result.callresult != CALL_RESULT.SUCCESS)
            {
                return result;
            }

            // A reply without demographics still yields a patient, with null fields.
            var demographics = response.Demographics ?? new Demographics();
            var address = demographics.Address;
            // Address joins the non-blank parts with commas. House number and road form one part,
            // trimmed so that a missing number leaves no stray space. For example, HouseName null,
            // HouseNumber 12, Road High St, Town Leeds and Postcode LS1 give "12 High St, Leeds,
            // LS1".
            result.patient = new PatientUpdate
            {
                NhsNumber = response.Identity?.NHSNumber ?? patientId,
                Title = demographics.Title,
                FirstName = demographics.FirstName,
                LastName = demographics.Surname,
                DateOfBirth = demographics.DateOfBirth,
                Gender = demographics.Gender,
                MobileNumber = demographics.Mobile,
                Email = demographics.Email,
                Address = address == null ? null
                    : string.Join(", ", new[] { address.HouseName, $"{address.HouseNumber} {address.Road}".Trim(), address.Locality, address.Town, address.County, address.Postcode }
                        .Where(s => !string.IsNullOrWhiteSpace(s)))
            };
            result.patient.ClinicalSystemId = GetClinicalSystemIdForPatient(result.patient);
            // Both ids hold the NHS number, matching what GetTargetSystemPatientID returns for the
            // open patient.
            result.patient.ClinicalSystemPatientId = result.patient.ClinicalSystemId;
            return result;
        }

        /// <summary>
        /// Opening a patient in SystmOne is not offered, so callers get false.
        /// </summary>
        public bool ShowPatientInClinicalSystem(string patientId)
        {
            return false;
        }
        #endregion

        #region Filing
        /// <summary>
        /// Running reflects the last connection check or failed send, so this throws until
        /// GetTargetSystem has succeeded.
        /// </summary>
        public void AssertCanAddClinicalRecord()
        {
            if (!Running)
            {
                throw new InvalidOperationException($"{TargetSystem} is not connected");
            }
        }

        public async Task<bool> TryAddToClinicalRecordAsync(ClinicalSystemUpdateRequest request)
        {
            // The message is filed as one coded event carrying the consultation text, followed by
            // one attachment event per uploaded file, all in a single record update.
            var events = new List<EventParameter> { new ClinicalCode { Code = GetFilingCode(request), FreeText = request.ConsultationText } };
            events.AddRange((request.Attachments ?? new AttachmentUploadRecord[0]).Select(a => new RecordAttachment { DocumentPath = a.FullPath }));

            var response = UpdatePatientRecord(request.PatientClinicalSystemId, events.ToArray());
            if (response.callresult != CALL_RESULT.SUCCESS)
            {
                return false;
            }

            // Only a successful update is stored; the event UID that SystmOne returned lets the
            // SystmOne attendant later look up that event and find it saved.
            await _sessionRepository.AddPendingFilingOperationAsync(new SystmOneFilingOperation
            {
                NhsNumber = request.PatientClinicalSystemId,
                MessageId = request.MessageId,
                SystmOneEventId = response.Response,
                IncludeAttachments = request.HasAttachments
            });
            return true;
        }

        /// <summary>
        /// Files a single attachment event outside the messaging flow, so no pending filing
        /// operation is recorded.
        /// </summary>
        public TargetResponse SaveAttachmentToClinicalSystem(string attachmentFile, PatientUpdate patient)
        {
            var response = UpdatePatientRecord(GetClinicalSystemIdForPatient(patient), new EventParameter[] { new RecordAttachment { DocumentPath = attachmentFile } });
            return new TargetResponse { callresult = response.callresult, ErrorMessage = response.ErrorMessage };
        }

        /// <summary>
        /// Updates the record of the patient with the given NHS number and closes it again
        /// (LeaveRecordOpen N). On a null reply the error message falls back to the stored
        /// ErrorInformation, which Send fills from the client's exception. Failures are kept in
        /// ErrorInformation and logged; Response carries the new event UID.
        /// </summary>
        private TCPResponse UpdatePatientRecord(string nhsNumber, EventParameter[] events)
        {
            var response = Send<UpdatePatientRecordParameters, UpdatePatientRecordResponse>(SystmOneFunctions.UpdatePatientRecord,
                new UpdatePatientRecordParameters
                {
                    Identity = new RequestIdentity { NhsNumber = nhsNumber },
                    Clinical = new Request.Clinical { Event = events },
                    LeaveRecordOpen = No
                });
            var result = new TCPResponse { callresult = ToCallResult(response), ErrorMessage = response?.ErrorMessage ?? ErrorInformation, Response = response?.EventUID };
            if (result.callresult != CALL_RESULT.SUCCESS)
            {
                ErrorInformation = result.ErrorMessage;
                Logger.Error($"{TargetSystem} did not update the record of patient {nhsNumber}: {result.callresult} {result.ErrorMessage}");
            }

            return result;
        }

        /// <summary>The read code a message is filed with, from the practice's coding.</summary>
        private Code GetFilingCode(ClinicalSystemUpdateRequest request)
        {
            // Without practice coding, no code is chosen.
            if (CodingDetails == null)
            {
                return null;
            }

            CodingEntry entry;
            // Email uses the clinician or the patient outgoing email code. Every other channel
            // uses the incoming SMS code for patient replies and the outgoing SMS code otherwise.
            switch (request.PatientContactChannel)
            {
                case PatientContactChannel.Email:
                    entry = request.IsToClinician ? CodingDetails.ClinicianEmailReadCodeOutgoing : CodingDetails.EmailReadCodeOutgoing;
                    break;
                default:
                    entry = request.IsPatientReply ? CodingDetails.SmsReadCodeIncoming : CodingDetails.SmsReadCodeOutgoing;
                    break;
            }

            // A missing entry or a blank read code gives null rather than a code with an empty
            // value.
            return string.IsNullOrEmpty(entry?.ReadCode) ? null : new Code { Code_ = entry.ReadCode, Scheme = CodeScheme };
        }
        #endregion

        #region Attachments
        /// <summary>
        /// Fetches attachments only and flattens them across all clinical events, taking the owner
        /// and date from the event that holds each attachment.
        /// </summary>
        public GetAttachmentsResponse GetPatientAttachments(string patientId)
        {
            var response = GetPatientRecord(patientId, attachments: true);
            var result = new GetAttachmentsResponse { callresult = ToCallResult(response), ErrorMessage = response?.ErrorMessage };
            if (result.callresult == CALL_RESULT.SUCCESS)
            {
                // An event date that DateTime.TryParse cannot read becomes DateTime.MinValue.
                result.Attachments = (response.Clinical?.Event ?? new Event[0])
                    .SelectMany(e => (e.Attachment ?? new Response.Attachment[0]).Select(a => new Attachment
                    {
                        DocumentUID = a.DocumentUID,
                        DocumentName = a.FileName,
                        FileName = a.FileName,
                        FileSize = a.FileSize,
                        Owner = e.DoneBy,
                        DateWritten = DateTime.TryParse(e.DateTime, out var written) ? written : default
                    }))
                    .ToList();
                // An empty list turns success into NO_ATTACHMENTS, so callers can tell a patient
                // without attachments from a failure.
                if (result.Attachments.Count == 0)
                {
                    result.callresult = CALL_RESULT.NO_ATTACHMENTS;
                }
            }

            return result;
        }

        /// <summary>
        /// SystmOne returns the document as base64 in the reply. It is decoded and written under
        /// writeToPath with the document UID as its file name, and that path is returned. An
        /// existing file of that name is overwritten, and a reply without content writes an empty
        /// file.
        /// </summary>
        public Widget.TargetSystems.GetDocumentResponse GetPatientAttachment(string patientId, string documentUid, string writeToPath)
        {
            var response = Send<GetDocumentParameters, Response.GetDocumentResponse>(SystmOneFunctions.GetDocument,
                new GetDocumentParameters { Identity = new RequestIdentity { NhsNumber = patientId }, DocumentUID = documentUid, WriteTo = writeToPath });
            var result = new Widget.TargetSystems.GetDocumentResponse { CallResult = ToCallResult(response), ErrorMessage = response?.ErrorMessage };
            if (result.CallResult == CALL_RESULT.SUCCESS)
            {
                var path = Path.Combine(writeToPath, documentUid);
                File.WriteAllBytes(path, Convert.FromBase64String(response.DocumentFile ?? string.Empty));
                result.Response = new ResponseClass { DocumentFile = path };
            }

            return result;
        }
        #endregion

        #region Requests
        /// <summary>
        /// Asks for either attachments or demographics, never both, and never for clinical codes;
        /// the record is closed again after reading.
        /// </summary>
        private GetPatientRecordResponse GetPatientRecord(string nhsNumber, bool attachments)
        {
            return Send<GetPatientRecordParameters, GetPatientRecordResponse>(SystmOneFunctions.GetPatientRecord, new GetPatientRecordParameters
            {
                Identity = new RequestIdentity { NhsNumber = nhsNumber },
                Filter = new Filter { Attachments = attachments ? Yes : No, Demographics = attachments ? No : Yes, ClinicalCode = No },
                LeaveRecordOpen = No
            });
        }

        /// <summary>
        /// A null reply means SystmOne was not reached. The open-record error message maps to
        /// PATIENT_NOT_FOUND, and any other message maps to SYSTEM_REPORTED_ERROR.
        /// </summary>
        private static CALL_RESULT ToCallResult(Response.Response response)
        {
            if (response == null)
            {
                return CALL_RESULT.UNABLE_TO_CONNECT_SYSTMONE;
            }

            if (string.IsNullOrEmpty(response.ErrorMessage))
            {
                return CALL_RESULT.SUCCESS;
            }

            return response.ErrorMessage == SystmOneErrorMessages.OpenRecord ? CALL_RESULT.PATIENT_NOT_FOUND : CALL_RESULT.SYSTEM_REPORTED_ERROR;
        }

        /// <summary>Sends a request; null when SystmOne could not be reached.</summary>
        private TResponse Send<TFunctionParameters, TResponse>(string function, TFunctionParameters parameters)
            where TFunctionParameters : FunctionParameters where TResponse : Response.Response
        {
            // A failed send marks the adapter as not running, so AssertCanAddClinicalRecord
            // refuses filing until GetTargetSystem succeeds again.
            var response = _systmOneClient.TrySendRequest<TFunctionParameters, TResponse>(CreateRequest(function, parameters), out var exception);
            if (exception != null)
            {
                ErrorInformation = exception.Message;
                Logger.Error(exception, $"{TargetSystem} did not answer {function}");
                Running = false;
            }

            // Unwraps the function response from the client's reply envelope; the result is null
            // if either is missing.
            return response?.Response;
        }

        /// <summary>
        /// Each request gets a fresh GUID as its RequestUID and the upper-cased machine name as its
        /// device id. The key is read from TargetAPIKey each time, so a later AddSupplierKey takes
        /// effect on the next request.
        /// </summary>
        public ClientIntegrationRequest<TFunctionParameters> CreateRequest<TFunctionParameters>(string function, TFunctionParameters parameters)
            where TFunctionParameters : FunctionParameters
        {
            return new ClientIntegrationRequest<TFunctionParameters>
            {
                APIKey = GetKey(TargetAPIKey),
                DeviceID = Environment.MachineName.ToUpper(),
                DeviceVersion = ApplicationVersion,
                RequestUID = Guid.NewGuid().ToString(),
                Function = function,
                FunctionVersion = ApplicationVersion,
                FunctionParameters = parameters
            };
        }

        /// <summary>
        /// A null key gives an empty string. Otherwise the SecureString is copied into unmanaged
        /// memory to be read as a string, and the finally block zeroes and frees that copy even if
        /// reading fails.
        /// </summary>
        private static string GetKey(SecureString key)
        {
            if (key == null)
            {
                return string.Empty;
            }

            var bstr = IntPtr.Zero;
            try
            {
                bstr = Marshal.SecureStringToGlobalAllocUnicode(key);
                return Marshal.PtrToStringUni(bstr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(bstr);
            }
        }
        #endregion
    }
}
