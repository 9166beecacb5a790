using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TordeNia.Widget.talnoVikApi;
using TordeNia.ClinicalSystems;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.Patient;

namespace TordeNia.Widget.Email
{
    /// <summary>
    /// View model for Send Email view
    /// </summary>
    public partial class SendEmailViewModel : SendMessageViewModelBase, ISendEmailViewModel
    {
        /// <summary>
        /// Gets a value indicating whether the current clinical system is EMIS
        /// </summary>
        public bool IsEmis => BuddyState.TargetSystemType == TordeNia.Widget.TargetSystems.ClinicalRecordsSystemType.Emis;

        private void UpdateMessageInputAppendix()
        {
            MessageInputViewModel.Appendix = string.Empty;
        }

        /// <summary>
        /// Specifies address of recipient to send message to and required parameters to lookup address (e.g. individual patient)
        /// </summary>
        private RecipientViewModel RecipientDetails { get; set; }

        private void RecipientAddressSelectionViewModel_RecipientChanged(object sender, RecipientViewModel template)
        {
            // Re-applies feature flags and re-evaluates the send command so the button reflects
            // the new recipient.
            RecipientDetails = template;
            ApplyFeatureFlags();
            SendMessageCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Empty once a recipient is chosen, so the warning disappears.
        /// </summary>
        public string RecipientWarning => RecipientDetails is null ? "Choose who the email is for" : string.Empty;

        public bool ShowRecipientBlankWarning { get; private set; }

        /// <summary>
        /// Comma-separated names of file-system attachments whose files no longer exist, for
        /// example "a.pdf, b.docx"; empty when every file is present.
        /// </summary>
        public string AttachmentFileNotFoundWarning => string.Join(", ", MessageInputViewModel.Attachments.OfType<IFileSystemAttachment>()
            .Where(a => !a.AttachmentInfo.Exists).Select(a => a.AttachmentInfo.Name));

        public bool ShowAttachmentWarning { get; private set; }

        /// <summary>
        /// Sends the message to the specified patient(s) from command button
        /// </summary>
        /// <returns>Send task</returns>
        public async Task ExecuteSendMessageAsync()
        {
            // A patient picked in the widget takes precedence over the clinical system's current
            // patient.
            var patient = PatientDetailsSource.SelectedPatientUpdate ?? BuddyState.CurrentPatient;
            await ExecuteSendMessageAsyncOnBackground(new SendMessageParameters
            {
                PatientClinicalSystemId = patient?.ClinicalSystemId,
                PatientId = PatientDetailsSource.SelectedPatientV2 != null ? PatientDetailsSource.SelectedPatientV2.id.ToString() : patient?.PatientId,
                Recipient = RecipientDetails,
                PatientNameAgeGender = PatientDetailsViewModel.PatientNameAgeGender,
                Subject = Subject,
                MessageText = GetMessageText(),
                MessageTextForPatientRecord = GetMessageTextForPatientRecord(),
                HasAttachment = HasAttachment,
                Attachments = MessageInputViewModel.Attachments.ToList(),
                SaveToClinicalSystem = SaveToPatientRecord,
                IncludePatientCareSummary = MessageInputViewModel.Attachments.OfType<PatientCareSummaryAttachment>().Any()
            });
        }

        /// <summary>
        /// Gets the message text from the view model
        /// </summary>
        private string GetMessageText()
        {
            // string.Concat turns a null FullText into an empty string, so callers can read Length
            // without a null check.
            return string.Concat(string.Empty, MessageInputViewModel.FullText);
        }

        private bool CanExecuteSendMessage(object arg)
        {
            // && binds tighter than ||, so IsDisabled alone enables sending; otherwise message
            // text, subject, a recipient and that recipient's email address must all be non-blank.
            // Since IsDisabled is always false here, only the && chain decides.
            return !string.IsNullOrWhiteSpace(MessageInputViewModel.MessageText)
                   && !string.IsNullOrWhiteSpace(Subject)
                   && RecipientDetails is not null
                   && (!string.IsNullOrWhiteSpace(RecipientDetails.EmailAddress))
                   || IsDisabled;
        }

        /// <summary>
        /// Gets view model for recipient address
        /// </summary>
        public IRecipientAddressSelectionViewModel RecipientAddressSelectionViewModel { get; }

        /// <summary>
        /// Gets or sets the subject of the email
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Initializes the view model
        /// </summary>
        /// <returns>Initialization task</returns>
        public override Task InitializeAsync()
        {
            return base.InitializeAsync();
        }


        /// <summary>
        /// Resets the view model
        /// </summary>
        protected override Task ResetAsync()
        {
            MessageInputViewModel.MessageText = string.Empty;
            Subject = string.Empty;
            RecipientAddressSelectionViewModel.Reset();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Prepopulate view model for a new email message
        /// </summary>
        /// <param name="patientId">Id of the patient to send message to</param>
        /// <param name="messageText">Message text</param>
        /// <param name="originalMessageId">Id of the original message to use as reply content</param>
        /// <param name="originalMessageDate">Data of the original message to use as reply content</param>
        /// <param name="originalRecipient">Original recipient of reply message</param>
        /// <returns>Prepopulate task</returns>
        public Task Prepopulate(string patientId, string messageText, string originalMessageId,
            string originalMessageDate, string originalRecipient)
        {
            // Runs off the calling thread. The reset comes first so any subject or recipient from
            // a previous message is cleared before new values are filled in.
            return Task.Run(async () =>
            {
                await ResetAsync().ConfigureAwait(false);
                MessageInputViewModel.MessageText = messageText;
                // A non-empty original message id marks this as a resend.
                _isResend = !string.IsNullOrEmpty(originalMessageId);
                _originalMessageId = originalMessageId;
                _originalMessageDate = originalMessageDate;
                _originalRecipient = originalRecipient;
                // A blank original recipient leaves the recipient selection empty after the reset.
                if (!string.IsNullOrWhiteSpace(originalRecipient))
                {
                    RecipientAddressSelectionViewModel.AddManualRecipient(originalRecipient);
                }
            });
        }

        /// <summary>
        /// Handles a patient change reported by the clinical system
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="patient">Updated patient</param>
        private void ClinicalSystemPatientChanged(object sender, PatientUpdate patient)
        {
            // Null patient updates are ignored.
            if (patient is not null)
            {
                _logger.Info(
                    $"Recieved Patient Changed event with {nameof(patient.ClinicalSystemId)}: {patient.ClinicalSystemId}");

                // To refresh preferred contact method
                PatientDetailsViewModel.RefreshCommunicationChannels();
            }
        }

        /// <summary>
        /// Determines if email view is disabled
        /// </summary>
        public bool IsDisabled => false;

        private bool HasAttachment
        {
            // Null entries in the attachment list are ignored when deciding whether there is an
            // attachment.
            get { return MessageInputViewModel.Attachments.Count(a => a is not null) > 0; }
        }

        /// <summary>
        /// Generates a set of info required to send a message
        /// </summary>
        /// <param name="isConsentGiven">Is patient consent given</param>
        /// <param name="sendMessageParams">Send message parameters</param>
        /// <param name="messageTime">Message timestamp</param>
        /// <returns>Proceed info</returns>
        protected override ProcessMessageRequestInfo GetProceedInfo(bool isConsentGiven, ISendMessageParams sendMessageParams,
            DateTime? messageTime = null)
        {
            // Throws InvalidCastException if the base class passes any other ISendMessageParams
            // type.
            SendMessageParameters sendEmailParameters = (SendMessageParameters)sendMessageParams;

            // Reports SUCCESSFUL only when the clinical system has a current patient; otherwise
            // FAILED with a null id.
            var currentPatientId = new ClinicalSystemPatientIdResponse(
                BuddyState.ClinicalSystem?.Patient != null ? CALL_RESULT.SUCCESSFUL : CALL_RESULT.FAILED,
                BuddyState.ClinicalSystem?.Patient?.ClinicalSystemId, BuddyState.ClinicalSystemName);


            var result = new ProcessMessageRequestInfo();

            result.PatientNhsNumber = PatientDetailsSource.SelectedPatientUpdate?.NhsNumber;
            result.PatientClinicalSystemId = sendEmailParameters.PatientClinicalSystemId;
            result.IsConsentGiven = isConsentGiven;
            result.HasAttachment = HasAttachment;
            // Lists the full paths of file-system attachments, one per line, for example
            // "C:\a.pdf\nC:\b.pdf". Other attachment types, such as the care summary, count
            // towards HasAttachment but are not named.
            result.AttachmentName = HasAttachment ? string.Join("\n", MessageInputViewModel.Attachments.OfType<IFileSystemAttachment>().Select(a => a.AttachmentInfo.FullName)) : string.Empty;
            result.PatientContactChannel = PatientContactChannel.Email;
            // Recipient must be non-null here; CanExecuteSendMessage only allows sending once a
            // recipient is chosen.
            result.PatientContactDetails = sendEmailParameters.Recipient.EmailAddress;
            result.DoesPhoneNumberMatch = true;
            result.DoesEmailMatch = true;
            result.ClinicalSystemState = new ClinicalSystemStateResponse(BuddyState.ClinicalSystemState, BuddyState.ClinicalSystemName);
            result.CurrentPatientId = currentPatientId;
            result.RecipientIdentityText = sendEmailParameters.Recipient.DisplayName;
            result.Subject = sendEmailParameters.Subject;
            result.MessageType = MessageType.ClinicianToClinician;

            result.IsOutOfHours = IsMesageTimeOutOfHours(messageTime);
            return result;
        }

        /// <summary>
        /// Initializes message input header and history
        /// </summary>
        /// <param name="smsSettings">SMS settings</param>
        /// <param name="emailSettings">Email settings</param>
        /// <returns>Task</returns>
        protected override Task InitializeMessageInputAsync(SMSSettings smsSettings, EmailSettings emailSettings)
        {
            MessageInputViewModel.Initialize(smsSettings, emailSettings);
            MessageInputViewModel.PatientContactChannel = PatientContactChannel.Email;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Performs sending of Email
        /// </summary>
        /// <param name="sendMessageParameters">Send message parameters</param>
        /// <returns>Task</returns>
        protected override async Task ProceedSendMessageAsync(ISendMessageParams sendMessageParameters)
        {
            SendMessageParameters sendEmailParameters = (SendMessageParameters)sendMessageParameters;
            await ProcessMessageAsync(sendEmailParameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Processes the message to be send, shows result to the user when completed
        /// </summary>
        /// <param name="sendMessageParameters">Send message parameters</param>
        /// <returns>Task</returns>
        private async Task ProcessMessageAsync(SendMessageParameters sendMessageParameters)
        {
            var messageText = GetMessageText();

            // The busy flag is set before the try so the finally block always clears it, whether
            // the send succeeds or throws.
            SetIsExecutingSend(true);
            try
            {
                var messageId = await SendMessageAsync(sendMessageParameters).ConfigureAwait(false);
                _logger.Info($"Clinician email {messageId} sent ({messageText.Length} characters)");

                // The patient record is updated only when the user asked for it and the clinical
                // system is available. An exception thrown here is handled by the same catch as a
                // failed send.
                if (sendMessageParameters.SaveToClinicalSystem && BuddyState.IsClinicalSystemAvailable)
                {
                    await ProcessAttachment(messageId, sendMessageParameters).ConfigureAwait(false);
                }

                // After ConfigureAwait(false) this may run on a pool thread, so view state changes
                // are marshalled through the dispatcher.
                _dispatchProvider.Invoke(() =>
                {
                    _messageSentViewModel.RefreshData(sendMessageParameters.PatientNameAgeGender, sendMessageParameters.Recipient.DisplayName,
                        sendMessageParameters.Recipient.EmailAddress, sendMessageParameters.MessageText, sendMessageParameters.Subject,
                        PatientContactChannel.Email, null);
                    WindowTitle = "Email sent";
                    ContentViewModel = _messageSentViewModel;
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "The clinician email could not be sent");
                // On failure the compose view is shown again so the user can retry.
                _dispatchProvider.Invoke(() => ContentViewModel = this);
                MessageDialogs.DialogHandler.DisplayErrorMessage("Send email", "The email could not be sent: " + ex.Message, ex.ToString(),
                    string.Empty, string.Empty, OwningWindow);
            }
            finally
            {
                // Both the busy and disabled states are cleared on every exit path.
                SetIsExecutingSend(false);
                SetDisabled(false);
            }
        }

        /// <summary>
        /// Perform sending request to clinical system
        /// </summary>
        /// <param name="sendMessageParameters">Send message parameters</param>
        /// <returns>Message id</returns>
        private async Task<string> SendMessageAsync(SendMessageParameters sendMessageParameters)
        {
            // Only FileAttachment entries are uploaded; when there are none, null is passed rather
            // than an empty list.
            var files = sendMessageParameters.Attachments.OfType<FileAttachment>().Select(a => a.AttachmentInfo).ToList();
            var messageId = await _messagingRepository.SendClinicianToClinicianMessageAsync(sendMessageParameters.PatientId, sendMessageParameters.Subject,
                sendMessageParameters.MessageText, files.Count > 0 ? files : null, sendMessageParameters.SaveToClinicalSystem,
                sendMessageParameters.Recipient.PhonebookId, sendMessageParameters.Recipient.EmailAddress, sendMessageParameters.IncludePatientCareSummary);

            // Only messages carrying file uploads are marked ready to send, and only after the
            // send call has returned their id.
            if (files.Count > 0)
            {
                await _messagingRepository.MarkClinicianMessageAsReadyToSendAsync(messageId);
            }

            return messageId;
        }

        private string GetMessageTextForPatientRecord()
        {
            // With subject "Hi" and text "Body" this yields "Subject:\nHi\nMessage:\nBody".
            return string.Join("\n",
                    "Subject:",
                    Subject,
                    "Message:",
                    MessageInputViewModel.MessageText);
        }

        /// <summary>
        /// Process message attachments
        /// </summary>
        /// <param name="messageId">Message unique identifier</param>
        /// <param name="sendMessageParameters">Email parameters</param>
        /// <returns>Task</returns>
        private async Task ProcessAttachment(string messageId, SendMessageParameters sendMessageParameters)
        {
            // Each upload record pairs the file name with its full path.
            var attachmentsList = MessageInputViewModel.Attachments.OfType<IFileSystemAttachment>()
                .Select(a => new AttachmentUploadRecord(a.AttachmentInfo.Name, a.AttachmentInfo.FullName)).ToList();
            await UpdateClinicalSystemInBackground(messageId, sendMessageParameters, attachmentsList, false, PatientContactChannel.Email).ConfigureAwait(false);
        }

        /// <summary>
        /// Updates clinical notes with message notification without waiting for clinical system to process it
        /// </summary>
        /// <param name="messageId">Message unique identifier</param>
        /// <param name="sendMessageParameters">Email parameters</param>
        /// <param name="attachments">Uploaded attachments</param>
        /// <param name="containsSelfbookLink">Whether the message contains a self-book link</param>
        /// <param name="patientContactChannel">Patient contact channel</param>
        /// <returns>Task</returns>
        private async Task UpdateClinicalSystemInBackground(string messageId, SendMessageParameters sendMessageParameters,
            IEnumerable<AttachmentUploadRecord> attachments, bool containsSelfbookLink, PatientContactChannel patientContactChannel)
        {
            using var cts = new CancellationTokenSource();

            // Task.Yield makes this method hand back an incomplete task before any clinical-system
            // work starts; the rest continues on the current context or thread pool.
            await Task.Yield();

            await UpdateClinicalSystem(
                    messageId,
                    sendMessageParameters,
                    attachments,
                    containsSelfbookLink,
                    patientContactChannel)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Updates clinical notes of the patient record with the sent message
        /// </summary>
        /// <param name="messageId">Message unique identifier</param>
        /// <param name="sendMessageParameters">Email parameters</param>
        /// <param name="attachments">Uploaded attachments</param>
        /// <param name="containsSelfbookLink">Whether the message contains a self-book link</param>
        /// <param name="patientContactChannel">Patient contact channel</param>
        /// <returns>Task</returns>
        private async Task UpdateClinicalSystem(string messageId,
            SendMessageParameters sendMessageParameters,
            IEnumerable<AttachmentUploadRecord> attachments,
            bool containsSelfbookLink,
            PatientContactChannel patientContactChannel)
        {
            // Delegates to the base overload, which takes the same arguments in a different order.
            await UpdateClinicalSystem(
                sendMessageParameters,
                patientContactChannel,
                messageId,
                attachments,
                containsSelfbookLink);
        }

        /// <summary>
        /// Gets owning window of a channel view model
        /// </summary>
        public override Window OwningWindow
        {
            get => base.OwningWindow;
            set
            {
                // Keeps the attachment selector and the sent view owned by the same window as this
                // view model.
                base.OwningWindow = value;
                _attachmentSelector.OwningWindow = value;
                _messageSentViewModel.OwningWindow = value;
            }
        }

        private string CreateTemporaryAttachmentFolder(string directory, Guid id)
        {
            try
            {

                // CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(directory))
                {
                    _ = Directory.CreateDirectory(directory);
                }
                if (!Directory.Exists(Path.Combine(directory, $"{id}")))
                {
                    _ = Directory.CreateDirectory(Path.Combine(directory, $"{id}"));
                }

                // The folder is the id's default string form under the given directory, and it is
                // created if absent.
                return Path.Combine(directory, $"{id}");
            }
            catch (Exception ex)
            {
                // Logs the namespace and method name before rethrowing.
                _logger.Error(ex, $"{MethodBase.GetCurrentMethod().DeclaringType.Namespace}.{MethodBase.GetCurrentMethod().Name}");
                throw ex;
            }

        }

        private async void StartBackgroundWork(object state)
        {

        }
    }
}
