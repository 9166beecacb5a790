using System;
using System.Threading.Tasks;
using TordeNia.Common;
using TordeNia.Widget.Patient;
using TordeNia.Widget.TargetSystems;

namespace TordeNia.Widget.ClinicalSystems
{
    /// <summary>
    /// The clinical records system the toolbar sits beside (EMIS Web, SystmOne, Illusion or the Demo system):
    /// follows its current patient and files messages and attachments into the patient record.
    /// </summary>
    public interface IClinicalSystemAdapter
    {
        /// <summary>The name shown for the clinical system.</summary>
        string TargetSystem { get; }

        ClinicalRecordsSystemType TargetSystemID { get; }

        /// <summary>The patient in focus; setting it raises <see cref="PatientChanged"/>.</summary>
        PatientUpdate Patient { get; set; }

        event EventHandler<PatientUpdate> PatientChanged;

        event EventHandler<PatientUpdate> PatientRefreshed;

        /// <summary>Connects to the clinical system.</summary>
        CALL_RESULT GetTargetSystem();

        /// <summary>Whether the clinical system runs and answers for the given practice database; connects if need be.</summary>
        CALL_RESULT IsTargetRunning(string database);

        ClinicalSystemStateResponse GetSystemState();

        /// <summary>The clinical system's id of the patient open in it.</summary>
        CALL_RESULT GetTargetSystemPatientID(out string patientId);

        ClinicalSystemPatientIdResponse GetCurrentPatientId();

        GetTargetSystemPatientDetailsResult GetTargetSystemPatientDetails(string patientId);

        string GetClinicalSystemIdForPatient(PatientUpdate patient);

        /// <summary>Opens the patient's record in the clinical system.</summary>
        bool ShowPatientInClinicalSystem(string patientId);

        /// <summary>Throws when nothing can be added to the record now.</summary>
        void AssertCanAddClinicalRecord();

        /// <summary>Files a message, its read code and its attachments into the patient record.</summary>
        Task<bool> TryAddToClinicalRecordAsync(ClinicalSystemUpdateRequest request);

        bool CanUploadFilesToClinicalRecord { get; }

        TargetResponse SaveAttachmentToClinicalSystem(string attachmentFile, PatientUpdate patient);

        GetAttachmentsResponse GetPatientAttachments(string patientId);

        GetDocumentResponse GetPatientAttachment(string patientId, string documentUid, string writeToPath);
    }
}
