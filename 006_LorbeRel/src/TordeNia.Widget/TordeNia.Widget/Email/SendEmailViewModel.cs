/*
 * Sends an email either on its own or with attachments that are first staged for the clinical
 * system. Both send paths call SendMessageAsync, fill the shared message-sent view model with the
 * recipient's details, then signal completion and show the send status. The attachment path first
 * checks the clinical system state and pauses the background writer while it works. Failures are
 * passed to ReportSendError, which logs them.
 */
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.MessagingWindow;
using System;
using System.Linq;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common.UserConfirmation;
using System.IO;
using System.Threading;

namespace TordeNia.Widget.Email
{
    public partial class SendEmailViewModel : SendMessageViewModelBase, ISendEmailViewModel
    {
        /// <summary>
        /// Logs the exception message and the inner exception's message, or an empty string when
        /// there is no inner exception, together with the current logging context.
        /// </summary>
        private async void ReportSendError(Exception exception)
        {
            Logger.Error("StackTrace", exception.Message, exception.InnerException?.Message ?? string.Empty, "TordeNia.Widget", "TordeNia.Widget/Email/SendEmailViewModel.cs", this.LoggingContext);
        }

        private async void SendAndUploadAttachmentAsync(string messageId, SendMessageParameters sendMessageParameters)
        {
            await this.SendMessageAsync(messageId, sendMessageParameters, CancellationToken.None, false, PatientContactChannel.Email);
            // The display name falls back to the email address when DisplayName is null or empty,
            // so a recipient with no display name shows the address in both places.
            this._messageSentViewModel.SetDetail(sendMessageParameters.PatientName, string.IsNullOrEmpty(sendMessageParameters.Recipient.DisplayName) ? sendMessageParameters.Recipient.EmailAddress : sendMessageParameters.Recipient.DisplayName, sendMessageParameters.Recipient.EmailAddress, sendMessageParameters.Subject, sendMessageParameters.Message, PatientContactChannel.Email, null);
            this.ShowSendStatus();
            this.SendMessageCompleted(this._messageSentViewModel);
        }

        private async void SendAndUploadAttachmentsAsync(string messageId, SendMessageParameters sendMessageParameters)
        {
            bool clinicalSystemEnabled = false;
            // Only SUCCESS and SUCCESS_WITH_WARNINGS enable sending. Any other result, including
            // values not listed here, leaves clinicalSystemEnabled false, so this method sends
            // nothing.
            switch (this.ClinicalSystemStateChecker.GetClinicalSystemState().CallResult)
            {
                case CALL_RESULT.SUCCESS:
                case CALL_RESULT.SUCCESS_WITH_WARNINGS:
                    clinicalSystemEnabled = true;
                    break;
                case CALL_RESULT.NOT_LOGGED_IN:
                    // The state is fetched again here rather than reused from the switch, so the
                    // message shown comes from a second call.
                    await this._userConfirmationProvider.ShowMessageAsync(this, this.ClinicalSystemStateChecker.GetClinicalSystemState().Message + "", "");
                    break;
                case CALL_RESULT.PATIENT_MISMATCH:
                    await this._userConfirmationProvider.ShowMessageAsync(this, this.ClinicalSystemStateChecker.GetClinicalSystemState().Message + "", "");
                    // On a patient mismatch, the add-attachment view is also closed once the
                    // message has been shown.
                    this._addAttachmentToPatientRecordViewModel.Close();
                    break;
            }

            if (clinicalSystemEnabled)
            {
                // The background writer is paused while files are copied and sent, and the finally
                // block turns it back on whether or not the send throws.
                this._clinicalSystemBackgroundWriter.ShouldContinue = false;
                string folder = null;
                try
                {
                    folder = this.CreateTemporaryFolder(this._workFolder, Guid.NewGuid());
                    // Each file-system attachment is copied into the temporary folder under its
                    // own file name. File.Copy does not overwrite here, so two attachments with
                    // the same name throw into the catch.
                    sendMessageParameters.Attachments.OfType<IFileSystemAttachment>()
                        .Select(t => new AttachmentUploadRecord(t.File.Name, t.File.FullName))
                        .ToList()
                        .ForEach(item => File.Copy(item.FilePath, Path.Combine(folder, "", Path.GetFileName(item.FilePath))));

                    // Each upload record pairs the attachment name with the temporary folder
                    // rather than the original file path.
                    await this.SendMessageAsync(messageId, sendMessageParameters, sendMessageParameters.Attachments.OfType<IFileSystemAttachment>().Select(t => new AttachmentUploadRecord(t.File.Name, folder)), true, PatientContactChannel.Email);
                    this.UpdateStatus("");
                    this._messageSentViewModel.SetDetail(sendMessageParameters.PatientName, string.IsNullOrEmpty(sendMessageParameters.Recipient.DisplayName) ? sendMessageParameters.Recipient.EmailAddress : sendMessageParameters.Recipient.DisplayName, sendMessageParameters.Recipient.EmailAddress, sendMessageParameters.Subject, sendMessageParameters.Message, PatientContactChannel.Email, null);
                    Directory.Delete(folder, true);
                    await this._messagingRepository.UninitialisedMessageByMetadataKeyAsync(messageId);
                    this.SendMessageCompleted(this._messageSentViewModel);
                    this.ShowSendStatus();
                    this.RefreshAllRecords(saveClientSystem: true);
                }
                catch (Exception exception)
                {
                    this.ReportSendError(exception);
                }
                finally
                {
                    try
                    {
                        // The folder is null if CreateTemporaryFolder threw, and it is already
                        // gone after the delete on the success path, hence both checks.
                        if (folder != null && Directory.Exists(folder))
                        {
                            Directory.Delete(folder, true);
                        }
                    }
                    catch (Exception exception)
                    {
                        // Cleanup errors are logged and swallowed so the writer flag below is
                        // still restored.
                        this.ReportSendError(exception);
                    }

                    this._clinicalSystemBackgroundWriter.ShouldContinue = true;
                }
            }
        }
    }
}
