/*
 * Handles commands for a patient reply: recording SMS consent, validating before a send,
 * confirming the recipient, saving attachments, and resetting the panel before raising a
 * completion or close event. The handlers share state kept across this partial class, such as the
 * busy flags, Fields and LastAction.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using TordeNia.Widget.BuddyCommon.Exceptions;
using TordeNia.Widget.BuddyCommon.Logging;
using TordeNia.Widget.BuddyCommon.SystemInterfaces;
using TordeNia.Widget.BuddyCommon.Utilities;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Commands;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Common.Controls;
using TordeNia.Widget.InTray.Messages;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.MessagingWindow.PDTaskPanes;
using TordeNia.Widget.Unassigned;
using TordeNia.Widget.Unassigned.CoreImplementations;

namespace TordeNia.Widget.InTray.Triage
{
    public partial class PatientReplyViewModel : EditableViewModelBase, IPatientReplyViewModel
    {
        private async Task OnSendMessageCommandAsync(string obj)
        {
            try
            {
                // Consent is set to true before the refresh, so the reloaded patient details
                // include it.
                await _patientRepository.UpdateSmsConsentAsync(_patientDetailsSource.Patient.PatientId, true);
                await _patientDetailsSource.RefreshAsync(true);
            }
            catch (BuddyNonCriticalException)
            {
                // Rethrown unchanged. This catch has to come before the general Exception catch,
                // or it would be wrapped there.
                throw;
            }
            catch (PatientInfoV2Exception)
            {
                /* just carry on */
            }
            catch (Exception e)
            {
                // Any other failure is wrapped in the send-error message, with the original kept
                // as the inner exception.
                throw new Exception(WidgetResources.ErrorWhenSendingMessage, e);
            }
        }
        private async void OnCreatePrescriptionCommandAsync(string obj)
        {
            await ValidateAsync();
            // If there is any validation error, nothing is sent. The sending, downloading and busy
            // flags are all cleared so the panel leaves its in-progress state.
            if (ValidationErrors.Count != 0)
            {
                WarningMessage = WidgetResources.ReplyHasValidationErrors;
                IsSending = false;
                ShowDownloadingMessage = false;
                IsBusy = false;
            }
            else
            {
                await SendReplyAsync();
            }
        }
        private async Task OnCreateLetterCommandAsync(string obj)
        {
            LastAction = string.Empty;
            IsEnabled(false);
            Fields.EnableAll();
            // The panel is reset the same way as on cancel, but this raises the completion event
            // instead of the close event.
            replyCompleted?.Invoke(this, EventArgs.Empty);
        }
        private async Task OnCancelCommandAsync(string obj)
        {
            LastAction = string.Empty;
            IsEnabled(false);
            Fields.EnableAll();
            closeHandler?.Invoke(this, EventArgs.Empty);
        }
        private async Task ConfirmSendAsync()
        {
            // The recipient is confirmed before either branch runs.
            await ConfirmRecipientAsync();
            if (_useFullMessageValidation)
            {
                ValidateAll();
            }
            else
            {
                await SendReplyAsync();
            }
        }
        private async void OnSaveAttachmentsCommand()
        {
            await SaveAttachmentsAsync();
        }
    }
}
