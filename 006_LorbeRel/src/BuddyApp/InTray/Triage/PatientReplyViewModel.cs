/*
 * Sends a staff reply to a patient once the clinical system's patient state allows it. Save marks
 * the form busy and checks the state code. It then either re-enables editing, prompting the user
 * first when the patient is unselected or mismatched, or runs UploadAttachments on a pool thread.
 * That method fills the practice-name token, appends NHS advice endpoints, loads SMS and email
 * settings, sends through the automatic channel and stores the returned status and service.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.Common.UserConfirmation;
using TordeNia.Common.Utils;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.UserConfirmation;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.ViewModels.InTray.Triage;

namespace TordeNia.Widget.InTray.Triage
{
    public partial class PatientReplyViewModel : EditableViewModelBase, IPatientReplyViewModel
    {
        private async Task Save()
        {
            // Setting busy and invalid together blocks a second save while the check and the send
            // run.
            IsBusy = true;
            IsValid = false;
            var canSend = false;

            // Check the clinical system before the message is sent
            var clinicalSystemState = ClinicalSystem.GetSystemState();
            // Only SUCCESS and NOT_SUPPORTED allow sending; any other code leaves canSend false,
            // and only the two patient codes below show a prompt.
            switch (clinicalSystemState.GetErrorCode())
            {
                case CALL_RESULT.SUCCESS:
                case CALL_RESULT.NOT_SUPPORTED:
                    canSend = true;
                    break;
                case CALL_RESULT.PATIENT_NOT_SELECTED:
                    await _userConfirmationProvider.Confirm(this,
                        string.Format(ClinicalSystem.GetSystemState().GetErrorMessage(), "Please select the patient in the clinical system."),
                        "Send reply");
                    break;
                case CALL_RESULT.PATIENT_MISMATCH:
                    await _userConfirmationProvider.Confirm(this,
                        string.Format(ClinicalSystem.GetSystemState().GetErrorMessage(), "Please check the patient in the clinical system."),
                        "Send reply");
                    break;
            }

            if (canSend)
            {
                await Task.Run(new Func<Task>(UploadAttachments));
            }
            else
            {
                // Sending was refused, so the form becomes editable again and the user can retry.
                IsBusy = false;
                IsValid = true;
            }
        }

        private async Task UploadAttachments()
        {
            BusyMessage = "Sending message...";

            // Every literal [PracticeName] token is replaced, e.g. "Thanks, [PracticeName]" with
            // practice name "Oak Lane" becomes "Thanks, Oak Lane".
            var regex = new Regex(@"\[PracticeName\]");
            var expectedText = regex.Replace(MessageText, _settingsProvider.PracticeName);

            // The exact type comparison skips subclasses of NhsAdviceAttachment, and each match
            // appends its endpoints to the text in list order.
            Attachments.Where(s => s.GetType() == typeof(NhsAdviceAttachment)).ToList()
                .ForEach(attachment => expectedText = AppendEndpoints(expectedText, attachment));

            // Send the message to the patient
            var smsSettings = await _settingsService.GetSmsSettings();
            var emailSettings = await _settingsService.GetEmailSettings();

            string returnService;
            SendStatus = SendStaffReplyMessageToPatient(
                expectedText, smsSettings, emailSettings, Patient, Triage, PatientContactChannel.Auto, out returnService);
            CurrentPatientService = returnService;
        }
    }
}
