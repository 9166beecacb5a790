/*
 * Keeps copies of the clinical system's current patient, taken from IBuddyState, next to a
 * separately settable "selected" patient. Both refresh methods copy under a one-slot semaphore, so
 * only one refresh runs at a time. TryRefreshAsync updates only the clinical-system copies.
 * RefreshAsync also pushes them into the selected copies when nothing is selected yet or when the
 * caller asks.
 */
using TordeNia.Common.Patient;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Patient;
using System.Threading;
using System.Threading.Tasks;

namespace TordeNia.Widget.MessagingWindow
{
    public class PatientDetailsSource : IPatientDetailsSource
    {
        private readonly IBuddyState _buddyState;
        private readonly SemaphoreSlim _semaphore;
        public PatientDetailsSource(IBuddyState buddyState)
        {
            _buddyState = buddyState;
            // An initial and maximum count of one makes the semaphore a mutual-exclusion lock that
            // can be awaited.
            _semaphore = new SemaphoreSlim(1, 1);
        }
        public PatientUpdate ClinicalSystemPatientUpdate { get; private set; }

        public clsPatientV2 ClinicalSystemPatientV2 { get; private set; }

        public PatientCommunicationDetails ClinicalSystemPatientCommunicationDetails { get; private set; }

        /// <summary>
        /// The selected values are public and settable, and these setters do not take the
        /// semaphore.
        /// </summary>
        public PatientUpdate SelectedPatientUpdate { get; set; }

        public clsPatientV2 SelectedPatientV2 { get; set; }

        public PatientCommunicationDetails SelectedPatientCommunicationDetails { get; set; }

        public GetLastMessageStatusResult LastMessageStatus { get; set; }

        public async Task TryRefreshAsync()
        {
            await _semaphore.WaitAsync();

            ClinicalSystemPatientUpdate = _buddyState.CurrentPatient;
            // When no details are available, the patient update is still replaced, but V2,
            // communication details and LastMessageStatus keep their previous values.
            if(_buddyState.CurrentPatientDetails != null)
            {
                ClinicalSystemPatientV2 = _buddyState.CurrentPatientDetails.PatientV2;
                ClinicalSystemPatientCommunicationDetails = _buddyState.CurrentPatientDetails.PatientCommunicationDetails;
                LastMessageStatus = _buddyState.CurrentPatientDetails.LastMessageStatus;
            }

            _semaphore.Release();
        }

        public async Task RefreshAsync(bool setSelectedPatientToCurrentPatient)
        {
            await _semaphore.WaitAsync();

            ClinicalSystemPatientUpdate = _buddyState.CurrentPatient;
            if(_buddyState.CurrentPatientDetails != null)
            {
                ClinicalSystemPatientV2 = _buddyState.CurrentPatientDetails.PatientV2;
                ClinicalSystemPatientCommunicationDetails = _buddyState.CurrentPatientDetails.PatientCommunicationDetails;
                LastMessageStatus = _buddyState.CurrentPatientDetails.LastMessageStatus;
            }
            // For example, RefreshAsync(false) with a selection already made leaves it untouched,
            // while RefreshAsync(true) or an empty selection adopts the current patient.
            // LastMessageStatus has no selected counterpart.
            if(SelectedPatientUpdate == null || setSelectedPatientToCurrentPatient)
            {
                SelectedPatientUpdate = ClinicalSystemPatientUpdate;
                SelectedPatientV2 = ClinicalSystemPatientV2;
                SelectedPatientCommunicationDetails = ClinicalSystemPatientCommunicationDetails;
            }

            _semaphore.Release();
        }
    }
}
