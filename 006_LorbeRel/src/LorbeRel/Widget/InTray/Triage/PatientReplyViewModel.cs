/*
 * Validates and sends a patient reply, and reacts to patient updates. CheckAndSend builds a
 * ProcessMessageRequestInfo from the patient details source, the attachment selector and the
 * clinical system. It runs each validator against the shared Errors collection, then either raises
 * error flags or sends the message. SendTriageCategory handles a PatientUpdate and clears every
 * error flag, whichever patient it names.
 */
using System;
using TordeNia.Common;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.Patient;

namespace TordeNia.Widget.InTray.Triage
{
    public partial class PatientReplyViewModel : EditableViewModelBase, IPatientReplyViewModel
    {
        /// <summary>
        /// Being async void, this returns to its caller at the first incomplete await, and the
        /// caller cannot await the refresh.
        /// </summary>
        private async void CheckForPatientNameErrorDelayed()
        {
            await RefreshAsync();
        }

        private async void CheckForPatientNameError()
        {
            await ReloadAsync();
        }

        private async void CheckAndSend()
        {
            // When the buddy is online, the buddy's current patient id is wrapped in a SUCCESS
            // response; otherwise the clinical system is asked for its current patient id.
            ClinicalSystemPatientIdResponse argPatientResponce = (_buddyState.State != BuddyState.OnLine)
                ? ClinicalSystem.GetCurrentPatientId()
                : new ClinicalSystemPatientIdResponse(CALL_RESULT.SUCCESS, _buddyState.CurrentPatient.PatientId, "PATIENT NAME NOT FOUND");

            ProcessMessageRequestInfo processMessageRequestInfo = new ProcessMessageRequestInfo();
            processMessageRequestInfo.Source = _patientDetailsSource.Patient.Source;
            processMessageRequestInfo.PatientId = _patientDetailsSource.Patient.PatientId;
            processMessageRequestInfo.IsReply = true;
            processMessageRequestInfo.IsCompose = IsCompose;
            // Only compose mode carries the selected file's full path as Id; with no file
            // selected, or when replying, Id is empty.
            processMessageRequestInfo.Id = IsCompose ? _attachmentSelector.SelectedFile?.FullName ?? string.Empty : string.Empty;
            processMessageRequestInfo.PatientName = _patientDetailsSource.Patient.Name;
            processMessageRequestInfo.IsNonClinicalRequest = NonClinicalCategory;
            processMessageRequestInfo.ClinicalSystem = ClinicalSystem.TargetSystem;
            processMessageRequestInfo.PatientIdResponse = argPatientResponce;
            processMessageRequestInfo.NhsNumber = _patientDetailsSource.Patient.NhsNumber;
            processMessageRequestInfo.ReceivedDateTime = GetReceivedDateTime(DateTime.UtcNow);
            processMessageRequestInfo.FileName = _attachmentSelector.FileName;

            // Clearing first means the count checked below reflects only this run's validators,
            // not errors left from an earlier attempt.
            Errors.Clear();
            ValidatePatient(processMessageRequestInfo);
            ValidatePatientIdResponse(processMessageRequestInfo.PatientIdResponse);
            ValidateMessage();
            ValidateTriageCategory(processMessageRequestInfo);
            ValidateAttachments(processMessageRequestInfo);
            ValidateMobileNumber(processMessageRequestInfo);
            ValidateConsent(processMessageRequestInfo);

            if (Errors.Count != 0)
            {
                ErrorMessage = "Unable to send the message. Please check the details.";
                ShowTriageCategoryErrorMessage = true;
                ShowSendErrorMessage = true;
                ShowMessageErrorMessage = true;
            }
            else
            {
                // Sending happens only when every validator left Errors empty.
                await SendMessageAsync();
            }
        }

        private async void SendTriageCategory(PatientUpdate patientUpdate)
        {
            // A null update or a read-only view is ignored, and the flags keep their state.
            if (patientUpdate == null || IsReadOnly) return;

            // Only an update for the patient this view shows triggers a triage category refresh
            // and a messaging requirement update.
            if (PatientId == patientUpdate.PatientId)
            {
                await _patientDetailsSource.UpdateTriageCategory(true);
                // UpdatePatientMessagingReq is run through the dispatch provider after the awaited
                // triage update completes.
                _dispatchProvider.Invoke(() =>
                {
                    UpdatePatientMessagingReq();
                });
                ShowPatientNameErrorMessage = false;
                ShowTriageCategoryErrorMessage = false;
                ShowMessageErrorMessage = false;
                ShowAttachmentErrorMessage = false;
                ShowMobileNumberErrorMessage = false;
                ShowConsentErrorMessage = false;
            }
            else
            {
                ShowTriageCategoryErrorMessage = false;
                ShowMessageErrorMessage = false;
                ShowAttachmentErrorMessage = false;
                ShowPatientNameErrorMessage = false;
                ShowMobileNumberErrorMessage = false;
                ShowConsentErrorMessage = false;
            }
        }
    }
}
