/*
 * Contract for a source of patient details that exposes two parallel sets of values. The
 * clinical-system set is read-only and the selected set is settable, and each set holds a patient
 * update, a patient record and communication details. RefreshAsync takes a flag that decides
 * whether the selection is reset to the current patient, whereas TryRefreshAsync takes no
 * arguments.
 */
using TordeNia.Common.Patient;
using TordeNia.Widget.Patient;
using System.Threading.Tasks;

namespace TordeNia.Widget.MessagingWindow
{
    public interface IPatientDetailsSource
    {
        PatientUpdate ClinicalSystemPatientUpdate { get; }
        clsPatientV2 ClinicalSystemPatientV2 { get; }
        PatientCommunicationDetails ClinicalSystemPatientCommunicationDetails { get; }

        PatientUpdate SelectedPatientUpdate { get; set; }
        clsPatientV2 SelectedPatientV2 { get; set; }
        PatientCommunicationDetails SelectedPatientCommunicationDetails { get; set; }

        GetLastMessageStatusResult LastMessageStatus { get; set; }

        Task RefreshAsync(bool setSelectedPatientToCurrentPatient);
        Task TryRefreshAsync();
    }
}
