/*
 * Connects the widget to the Illusion clinical system. It combines a check for a local process
 * with calls through an API manager that is built from the settings provider. The setter methods
 * store practice settings, either in private fields or in base-class properties such as
 * TargetAPIKey, ODSCode and Address. The patient lookups run async API calls on the thread pool
 * and block until they finish. They report the outcome as CALL_RESULT codes instead of throwing.
 * Writing to the record first checks that the patient currently being viewed matches the request,
 * and only then sends a read-code payload.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using TordeNia.Common;
using TordeNia.Common.Patient;
using TordeNia.Widget;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Manager;
using TordeNia.Widget.Patient;
using TordeNia.Widget.TargetSystems;
using Newtonsoft.Json;

namespace TordeNia.ClinicalSystems.Illusion
{
    public class IllusionClinicalSystem : TargetApplicationBase,
        IClinicalSystemAdapter, IDisposable
    {
        private IllusionApiManager _illusionApiManager;
        private readonly IPatientService _patientService;
        private string _clinicLicense;
        private string _app;
        private string _consumerKey;
        private string _siteCode;
        private string _userInPatientApp;
        private int _port;
        private string _endpoint;

        public override string TargetSystem => "Illusion";

        public IllusionClinicalSystem(IBuddyLoggerFactory loggerFactory,
            ISettingsProvider settingsProvider, IPatientService patientService)
            : base(ClinicalRecordsSystemType.Illusion,
                loggerFactory.GetLoggerFor<IllusionClinicalSystem>())
        {
            _patientService = patientService;
            _illusionApiManager = new IllusionApiManager(settingsProvider);
        }
        
        /// <summary>
        /// Reading this property throws, so callers cannot use it to ask whether file upload is
        /// possible.
        /// </summary>
        public bool CanUploadFilesToClinicalRecord => throw new NotSupportedException();

        #region Practice settings
        public void SetClinicLicense(string clinicLicense) => _clinicLicense = clinicLicense;

        public void AddApp(string app) => _app = app;

        /// <summary>
        /// A null supplier key becomes an empty string before conversion, so ToSecureString is
        /// never given null.
        /// </summary>
        public void AddSupplierKey(string supplierKey) => TargetAPIKey = (supplierKey ?? string.Empty).ToSecureString();

        public void AddConsumerKey(string consumerKey) => _consumerKey = consumerKey;

        /// <summary>The practice's ODS code.</summary>
        public void AddClinicCode(string clinicCode) => ODSCode = clinicCode;

        public void AddSiteCode(string siteCode) => _siteCode = siteCode;

        public void AddUserInPatientApp(string userInPatientApp) => _userInPatientApp = userInPatientApp;

        public void AddIpAddress(string ipAddress) => Address = ipAddress;

        public void AddPort(int port) => _port = port;

        public void AddUrlEndpoints(string endpoint) => _endpoint = endpoint;
        #endregion

        /// <summary>
        /// Performs no checks, so it never stops a record from being added.
        /// </summary>
        public void AssertCanAddClinicalRecord()
        {
        }

        public void Dispose()
        {
        }

        public override string GetClinicalSystemIdForPatient(PatientUpdate patient)
        {            
            // Returns an empty string when either the patient or its clinical system id is null.
            return patient?.ClinicalSystemPatientId ?? string.Empty;
        }

        public GetDocumentResponse GetPatientAttachment(string patientId, string documentUid, string writeToPath)
        {
            throw new NotSupportedException();
        }

        public GetAttachmentsResponse GetPatientAttachments(string patientId)
        {
            throw new NotSupportedException();
        }

        public ClinicalSystemStateResponse GetSystemState()
        {
            // ODSCode is passed as the database argument, but IsTargetRunning decides only from
            // the local process list.
            return new ClinicalSystemStateResponse(IsTargetRunning(ODSCode), TargetSystem);
        }

        public CALL_RESULT GetTargetSystem()
        {
            throw new NotSupportedException();
        }

        public GetTargetSystemPatientDetailsResult GetTargetSystemPatientDetails(string patientId)
        {
            var result = new GetTargetSystemPatientDetailsResult
            {
                callresult = CALL_RESULT.ERROR
            };

            try
            {
                // Task.Run moves the async call onto the thread pool, so blocking on Result does
                // not wait on a captured synchronization context. Any failure comes out of Result
                // as an AggregateException and is handled by the catch below.
                var task = Task.Run(async () => await _illusionApiManager.GetPatientDataAsync(patientId));
                var patientResponse = task.Result;

                // The local patient service is queried whether or not the API found the patient,
                // but its result is only attached on success.
                var patient = _patientService.syncGetPatientDetails(patientId);

                if (patientResponse != null)
                {
                    // Maps API names onto the update: Mobile to MobileNumber, DOB to DateOfBirth,
                    // HospitalNumber to PatientNumber and AllocatedGp to AllocatedGpName.
                    // ClinicalSystemId takes the same value as ClinicalSystemPatientId.
                    var patientUpdate = new PatientUpdate()
                    {
                        ClinicalSystemPatientId = patientResponse.ClinicalSystemPatientId,
                        ClinicalSystemId = patientResponse.ClinicalSystemPatientId,
                        FirstName = patientResponse.FirstName,
                        LastName = patientResponse.LastName,
                        Email = patientResponse.Email,
                        MobileNumber = patientResponse.Mobile,
                        DateOfBirth = patientResponse.DOB,
                        NhsNumber = patientResponse.NHSNumber,
                        PatientNumber = patientResponse.HospitalNumber,
                        AllocatedGpId = patientResponse.AllocatedGpId,
                        AllocatedGpName = patientResponse.AllocatedGp,
                        Gender = patientResponse.Gender,
                        Address = patientResponse.Address
                    };

                    result.callresult = CALL_RESULT.SUCCESS;
                    result.patient = patientUpdate;
                    result.CombinedPatientData = patient;
                }
                else
                {
                    // A null API response means no patient data came back for this id.
                    result.callresult = CALL_RESULT.NOT_IN_CONTEXT;
                }
            }
            catch (Exception)
            {
                result.callresult = CALL_RESULT.INTERNAL_EXCEPTION;
            }

            return result;
        }

        public override CALL_RESULT GetTargetSystemPatientID(out string patientId)
        {
            try
            { 
                var task = Task.Run(async () => await _illusionApiManager.GetCurrentlyViewedPatient());
                // A null or empty id is read as no patient being open in the clinical system.
                patientId = task.Result;

                if (string.IsNullOrEmpty(patientId))
                    return CALL_RESULT.NOT_IN_CONTEXT;
                else
                    return CALL_RESULT.SUCCESS;
            }
            catch (Exception)
            {
                // The out parameter must be assigned on every path, so a failure still hands back
                // an empty string.
                patientId = "";
                return CALL_RESULT.INTERNAL_EXCEPTION;
            }
        }

        public CALL_RESULT IsTargetRunning(string database)
        {
            var result = CALL_RESULT.SUCCESS;

            // Counts running processes with the base-class ProcessName. Zero matches means the
            // clinical system is not running on this machine, whatever database was passed.
            if (Process.GetProcessesByName(ProcessName).ToList().Count <= 0)
            {
                result = CALL_RESULT.NOT_CONNECTED;
                return result;
            }

            return result;
        }

        public TargetResponse SaveAttachmentToClinicalSystem(string attachmentFile, PatientUpdate patient)
        {
            throw new NotSupportedException();
        }

        public bool ShowPatientInClinicalSystem(string patientId)
        {
            throw new NotSupportedException();
        }

        public async Task<bool> TryAddToClinicalRecordAsync(ClinicalSystemUpdateRequest request)
        {
            // The && short-circuits. If the current patient id differs from the request's id,
            // nothing is saved and false is returned. Exceptions from the save are not caught
            // here.
            return GetCurrentPatientId().PatientId == request.PatientClinicalSystemId
                && await _illusionApiManager.SaveReadCodeDataAsync(GetReadCodeData(request));
        }

        private ReadCodeData GetReadCodeData(ClinicalSystemUpdateRequest request)
        {
            var readCodeData = new ReadCodeData();

            readCodeData.Term = request.ConsultationText;
            readCodeData.ClinicalSystemPatientId = request.PatientClinicalSystemId;
            // PatientNumber is filled only when the base-class Patient is the patient this request
            // is for. For example, if Patient holds id "A" and the request is for "B",
            // PatientNumber stays null.
            readCodeData.PatientNumber = Patient?.ClinicalSystemPatientId == request.PatientClinicalSystemId ? Patient.PatientNumber : null;
            readCodeData.IsCompleted = request.IsCompleted;

            return readCodeData;
        }
    }
}
