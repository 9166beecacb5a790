/*
 * Sends a composed message through the messaging repository and then follows up according to
 * IsEmail: email sends file their attachments to the patient record, while other sends save the
 * message to the record as a secure message, show follow-up options and reset the page. When a
 * send fails, SendMessageException reasons are sorted case by case, and each case resets the page
 * and hides the save-to-record button. Any other exception is logged under a single error code.
 * The id returned by the repository links each send to its record entry.
 */
namespace TordeNia.Widget.Email
{
    using TordeNia.Common.Enums;
    using TordeNia.ClinicalSystems;
    using TordeNia.Common.Constants;
    using TordeNia.Widget.Common;
    using TordeNia.Widget.DataAccess.Messaging;
    using TordeNia.Widget.MessageDialogs;
    using TordeNia.Widget.MessagingWindow;
    using TordeNia.Widget.MessagingWindow.Attachments;
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using TordeNia.Common.Models;
    using TordeNia.Widget.Common.Data;
    using TordeNia.Widget.Common.ViewModels;
    using TordeNia.Widget.Common.Extensions;
    using TordeNia.Widget.DataAccess.Clinical;
    using TordeNia.Widget.Common.Managers;
    using TordeNia.Widget.Common.Messenger.Messages;
    using TordeNia.Widget.Constants;
    using TordeNia.Common.Interfaces;

    public partial class SendEmailViewModel : SendMessageViewModelBase, ISendEmailViewModel
    {
        /// <summary>
        /// Every failure path calls GoBackToResetPage(false) and sets ShowSaveToRecordButton to
        /// false, so a failed send never leaves that button offered. Exceptions thrown by the
        /// follow-up record calls are caught here too, not only those from the send itself.
        /// </summary>
        public async Task SendMessageAsync(SendMessageParameters sendMessageParameters)
        {
            try
            {
                // This id is the repository's string result, and both follow-up branches receive
                // it, so they run only after the send has completed.
                var messageId = await this.SendToSjadowAsync(sendMessageParameters);

                if (this.IsEmail)
                {
                    await this.SendAttachmentToPatientRecordAsync(messageId, sendMessageParameters);
                }
                else
                {
                    // Non-email sends are saved under the SecureMessage channel; the null and
                    // false arguments are passed as they stand.
                    await this.SaveToRecordAsync(
                        messageId,
                        sendMessageParameters,
                        null,
                        false,
                        PatientContactChannel.SecureMessage);

                    // InvokeAsync is not awaited, so the options dialog is queued on the
                    // dispatcher while GoBackToResetPage(true) runs straight away.
                    this._dispatchProvider.InvokeAsync(() => this.ShowMessageOptions(sendMessageParameters));
                    this.GoBackToResetPage(true);
                }
            }
            catch (SendMessageException sendMessageException)
            {
                // Both Forbidden reasons show the exception's own dialog for InboxMessage. Size,
                // permission and upstream failures show ShowSendFailedDialog with the matching
                // reason. Invoke runs these dialogs synchronously on the dispatcher before the
                // switch moves on.
                switch (sendMessageException.SendMessageFailureReason)
                {
                    case SendMessageFailureReason.ClinicalSystemFailForbidden:
                        this.GoBackToResetPage(false);
                        this.ShowSaveToRecordButton = false;
                        this._dispatchProvider.Invoke(() => sendMessageException.ShowSendMessageFailureMessageDialog(this.InboxMessage));
                        break;

                    case SendMessageFailureReason.AttachmentSizeExceeded:
                        this.GoBackToResetPage(false);
                        this.ShowSaveToRecordButton = false;
                        this._dispatchProvider.Invoke(() => this.ShowSendFailedDialog(sendMessageParameters, SendMessageFailureReason.AttachmentSizeExceeded));
                        break;

                    case SendMessageFailureReason.LackingRequiredTpPPermissions:
                        this.GoBackToResetPage(false);
                        this.ShowSaveToRecordButton = false;
                        this._dispatchProvider.Invoke(() => this.ShowSendFailedDialog(sendMessageParameters, SendMessageFailureReason.LackingRequiredTpPPermissions));
                        break;

                    case SendMessageFailureReason.UpstreamFailure:
                        this.GoBackToResetPage(false);
                        this.ShowSaveToRecordButton = false;
                        this._dispatchProvider.Invoke(() => this.ShowSendFailedDialog(sendMessageParameters, SendMessageFailureReason.UpstreamFailure));
                        break;

                    case SendMessageFailureReason.Forbidden:
                        this.GoBackToResetPage(false);
                        this.ShowSaveToRecordButton = false;
                        this._dispatchProvider.Invoke(() => sendMessageException.ShowSendMessageFailureMessageDialog(this.InboxMessage));
                        break;

                    default:
                        // Only unlisted reasons are logged, with an empty string when there is no
                        // inner exception; the listed reasons show a dialog instead of logging.
                        ClientLogger.Error(
                            "Send failed.",
                            sendMessageException.Message,
                            sendMessageException.InnerException?.Message ?? string.Empty,
                            nameof(SendEmailViewModel),
                            "SendMessageFailed",
                            this.MyGPUserId);

                        this.GoBackToResetPage(false);
                        this.ShowSaveToRecordButton = false;
                        break;
                }

                // Whatever the failure reason, an active ProceedViewModel is reset after the
                // switch.
                if (this.ActiveViewModel is ProceedViewModel)
                {
                    ((ProceedViewModel)this.ActiveViewModel).Reset();
                }
            }
            catch (Exception exception)
            {
                // Every non-send exception is logged under Send_Timeout_Message, whatever its
                // actual cause. The dialog object supplies only the logged message and code and is
                // not shown.
                var exceptionMessageDialog = new BuddyErrorMessage(BuddyErrorCodes.Send_Timeout_Message);

                ClientLogger.Error(
                    "Send failed.",
                    exceptionMessageDialog.ErrorMessage,
                    exception.Message,
                    nameof(SendEmailViewModel),
                    exceptionMessageDialog.ErrorCode.ToString(),
                    this.MyGPUserId);

                this.GoBackToResetPage(false);
                this.ShowSaveToRecordButton = false;
            }
        }

        /// <summary>
        /// Refreshes the conversation before clearing the editor, so the sent message is fetched
        /// before the editor's fields and attachments are reset. IsResetting is raised only around
        /// the four editor changes, and the sending, attachment and sent flags are set after it is
        /// lowered.
        /// </summary>
        private async Task PostSendAsync()
        {
            await this.RefreshConversationAsync();

            this.MessageEditor.IsResetting = true;
            this.MessageEditor.MessageText = string.Empty;
            this.MessageEditor.SubjectLine = EmailConstants.DefaultSubjectLine;
            this.MessageEditor.Attachments.Clear();
            this.MessageEditor.IsResetting = false;
            this.IsSending = false;
            this.AttachmentFileListManager.IsEnabled = true;
            this.IsMessageSent = true;
        }

        /// <summary>
        /// When IsEmail is true, only attachments that implement IFileSystemAttachment are sent as
        /// files, so any other kind is dropped. When it is false, null is passed. An empty
        /// MedicalRecordNumber is sent as null rather than as an empty string.
        /// </summary>
        private async Task<string> SendToSjadowAsync(SendMessageParameters sendMessageParameters)
        {
            var clinicalSystemResponse = await this._messagingRepository.SendMessageAsync(
                sendMessageParameters.ClinicalSystemRecordInfo,
                sendMessageParameters.MessageContentText,
                sendMessageParameters.MessageSummary,
                this.IsEmail ? from file in sendMessageParameters.Attachments.OfType<IFileSystemAttachment>()
                               select file.File : null,
                true,
                sendMessageParameters.Patient.MedicalRecordNumber != string.Empty ? sendMessageParameters.Patient.MedicalRecordNumber : null,
                sendMessageParameters.Patient.ConversationThreadId,
                sendMessageParameters.Category);

            // The repository's response string is returned unchanged, and SendMessageAsync uses it
            // as the message id.
            return clinicalSystemResponse;
        }
    }
}
