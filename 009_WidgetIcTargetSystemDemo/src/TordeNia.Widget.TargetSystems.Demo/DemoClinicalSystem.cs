/*
 * Adapts the demo clinical system to the widget's clinical system interface. It delegates each
 * request to a DemoAPIManager and translates the DEMO_RESULT codes and text fields that come back
 * into CALL_RESULT values and PatientUpdate objects. GetTargetSystem or IsTargetRunning opens the
 * connection that the patient and attachment methods then reuse through the shared manager. Adding
 * records to the clinical record and showing a patient in the clinical system are not supported:
 * those members return false, and the assert does nothing.
 */
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Patient;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Linq.Expressions;
using TordeNia.Common;

namespace TordeNia.Widget.TargetSystems.Demo
{
    public class DemoClinicalSystem : TargetApplicationBase, IClinicalSystemAdapter, IDisposable
    {

        /// <summary>
        /// GetTargetSystem replaces this manager, so methods called after it use the new manager
        /// and its connection.
        /// </summary>
        private DemoAPIManager dam;
        public DemoClinicalSystem(IBuddyLoggerFactory loggerFactory) : base(ClinicalRecordsSystemType.Demo, loggerFactory.GetLoggerFor<DemoClinicalSystem>()) {
            this.dam = new DemoAPIManager();
        }

        public void Dispose()
        {
           
        }

        public override string TargetSystem => "talnoVik Demo";

        public ClinicalSystemStateResponse GetSystemState()
        {
            return new ClinicalSystemStateResponse(IsTargetRunning(this.ODSCode), this.TargetSystem);
        }

        public CALL_RESULT GetTargetSystem()
        {
            CALL_RESULT cr = CALL_RESULT.ERROR_UNKNOWN;
             // Each call starts from a new manager, so the connection is opened again below.
             dam = new DemoAPIManager();

            // If the connect fails, its code is returned unchanged. Only after a successful
            // connect does the location lookup choose between SUCCESS and ERROR_FAILED.
            cr = dam.ConnectToDemoSystem();
            if (cr == CALL_RESULT.SUCCESS)
            {
                DemoAPIResponse dar = dam.GetLocation();
                if (dar != null)
                {
                    if (dar.CallResult == DEMO_RESULT.SUCCESS)
                    {
                        cr = CALL_RESULT.SUCCESS;
                    }
                    else
                    {
                        cr = CALL_RESULT.ERROR_FAILED;
                    }
                }
                else
                {
                    cr = CALL_RESULT.ERROR_UNKNOWN;
                }
            }

            return cr;

        }

        public GetTargetSystemPatientDetailsResult GetTargetSystemPatientDetails(string patientId)
        {
            GetTargetSystemPatientDetailsResult result = new GetTargetSystemPatientDetailsResult();
            result.callresult = CALL_RESULT.ERROR_UNKNOWN;

            // Requires a connection opened earlier through GetTargetSystem or IsTargetRunning.
            DemoAPIResponse dar = dam.GetDemoSystemPatient();
            if (dar != null)
            {
                if (dar.CallResult == DEMO_RESULT.SUCCESS)
                {
                    // Date of birth is fixed as 1980-01-01 for every patient. Sending is excluded
                    // unless the consent text lowercases to exactly "opt in": "Opt In" gives
                    // false, while "opt out" or "" gives true.
                    PatientUpdate p = new PatientUpdate()
                    {
                        Title = dar.Title,
                        LastName = dar.Surname,
                        FirstName = dar.Forename,
                        MobileNumber = dar.MobileNumber,
                        NhsNumber = dar.PatientID,
                        DateOfBirth = "1980-01-01",
                        ExcludeSending = dar.SMSConsent.ToLower() != "opt in"
                    };
                    // Set after the object is constructed, because the ID is derived from the NHS
                    // number filled in above.
                    p.ClinicalSystemId = this.GetClinicalSystemIdForPatient(p);
                    result.patient = p;
                    result.callresult = CALL_RESULT.SUCCESS;
                }
                else if (dar.CallResult == DEMO_RESULT.FAILED_TO_CONNECT)
                {
                    result.callresult = CALL_RESULT.FAILED_TO_CONNECT;
                }
                else if (dar.CallResult == DEMO_RESULT.NO_PATIENT_LOADED)
                {
                    result.callresult = CALL_RESULT.DEMO_NO_PATIENT_LOADED;
                }
                else
                {
                    // ERROR and NO_ATTACHMENTS have no branch of their own and become
                    // ERROR_UNKNOWN.
                    result.callresult = CALL_RESULT.ERROR_UNKNOWN;
                }
            }
            else
            {
                result.callresult = CALL_RESULT.ERROR_UNKNOWN;
            }

            return result;
        }

        public override string GetClinicalSystemIdForPatient(PatientUpdate patient)
        {
            // Falls back to an empty string when the patient or its NHS number is null.
            return patient?.NhsNumber ?? string.Empty;
        }

        public override CALL_RESULT GetTargetSystemPatientID(out string patientId)
        {
            CALL_RESULT result = CALL_RESULT.ERROR_UNKNOWN;
            // The out value stays empty unless the demo system returns a patient ID, so callers
            // must check the result before using it.
            patientId = "";
            DemoAPIResponse dar = dam.GetDemoSystemPatientID();
            if (dar != null)
            {
                if (dar.CallResult == DEMO_RESULT.SUCCESS)
                {
                    patientId = dar.PatientID;
                    result = CALL_RESULT.SUCCESS;
                }
            }
            return result;
        }

        public CALL_RESULT IsTargetRunning(string Database)
        {
            List<Process> sOProcesses;

            // ProcessName comes from the base class, and exactly one matching process is required
            // before a connection is attempted.
            sOProcesses = Process.GetProcessesByName(this.ProcessName).ToList();

            if (sOProcesses.Count == 0)
            {
                return CALL_RESULT.ERROR_NOT_RUNNING;
            }
            else if (sOProcesses.Count > 1)
            {
                return CALL_RESULT.MULTIPLE_INSTANCES_RUNNING;
            }

            // With exactly one process found, the result is that of reconnecting, which replaces
            // the manager's client.
            return dam.ConnectToDemoSystem();
        }

        public bool CanUploadFilesToClinicalRecord => false;

        public bool ShowPatientInClinicalSystem(string patientId) => false;

        public CALL_RESULT IsPatientStillInFocus(string patientID)
        {
            // Any reply that is not a success, such as no patient loaded or no answer, leaves this
            // value in place.
            CALL_RESULT result = CALL_RESULT.NOT_CURRENT_PATIENT_CONTEXT;
            DemoAPIResponse dar = dam.GetDemoSystemPatientID();
            if (dar.CallResult == DEMO_RESULT.SUCCESS)
            {
                // Exact, case-sensitive match against the trimmed ID, so "123" matches only "123".
                if (dar.PatientID == patientID)
                {
                    result = CALL_RESULT.STILL_PATIENT_CONTEXT;
                }
                else
                {
                    result = CALL_RESULT.NOT_CURRENT_PATIENT_CONTEXT;
                }
            }

            return result;
        }

        public GetDocumentResponse GetPatientAttachment(string patientId, string documentUid, string WriteToPath)
        {
            GetDocumentResponse result = new GetDocumentResponse();
            result = dam.GetPatientAttachment(patientId, documentUid, WriteToPath);
            return result;
        }

        public GetAttachmentsResponse GetPatientAttachments(string patientId)
        {
            return dam.getDocumentResponses();
        }

        public Task<bool> TryAddToClinicalRecordAsync(ClinicalSystemUpdateRequest request)
        {
            // Always reports that nothing was added, returned as an already completed task.
            return Task.FromResult(false);
        }

        /// <summary>
        /// The body is empty, so this check never throws.
        /// </summary>
        public void AssertCanAddClinicalRecord()
        {

        }

        public TargetResponse SaveAttachmentToClinicalSystem(string attachmentFile, PatientUpdate patient) {
            TargetResponse response = new TargetResponse();
            string patientId = patient.NhsNumber;
            DemoAPIResponse dar = dam.SaveAttachmentToClinicalSystem(attachmentFile, patientId );
            // For any other result, callresult keeps whatever value the TargetResponse constructor
            // gave it.
            if (dar.CallResult == DEMO_RESULT.SUCCESS ) {
                response.callresult = CALL_RESULT.SUCCESS;
            }
            return response;
        }
    }
}
