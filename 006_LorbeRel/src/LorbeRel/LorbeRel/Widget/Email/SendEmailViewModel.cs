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
using static TordeNia.Widget.ClinicalSystems.TrustHelpers;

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
        public bool IsEmis => ClinicalSystem == ClinicalSystemShortName.Emis;

        private void UpdateMessageInputAppendix()
        {
            MessageInput = string.Empty;
        }

        /// <summary>
        /// Specifies address of recipient to send message to and required parameters to lookup address (e.g. individual patient)
        /// </summary>
        private RecipientViewModel RecipientDetails { get; set; }

        private void RecipientAddressSelectionViewModel_RecipientChanged(object sender, RecipientViewModel template)
        {
            RecipientAddressSelectionChanged(template);
        }

        /// <summary>
        /// Sends the message to the specified patient(s) from command button
        /// </summary>
        /// <returns>Send task</returns>
        public async Task ExecuteSendMessageAsync()
        {
            await RunWithSendButtonBusyIndicatorAsync(() =>
            {
                return ProceedAsync(AppConstants.ProcessMessageRequestInfo.SemRecordingNameCaption);
            });
        }

        /// <summary>
        /// Gets the message text from the view model
        /// </summary>
        private string GetMessageText()
        {
            return string.Concat(string.Empty, MessageInput);
        }

        private bool CanExecuteSendMessage(object arg)
        {
            return !string.IsNullOrWhiteSpace(MessageInput)
                   && !string.IsNullOrWhiteSpace(Subject)
                   && RecipientDetails is not null
                   && (RecipientAddressSelectionViewModel.IsEnvelopeValid)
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
            return RunWithMainContentBusyIndicatorAsync(() =>
            {
                return Task.CompletedTask;
            });
        }


        /// <summary>
        /// Resets the view model
        /// </summary>
        protected override Task ResetAsync()
        {
            IsPatientSelected = true;
            MandatoryRisk = false;
            MessageInput = string.Empty;
            BusyText = string.Empty;
            RiskMessageType = RiskMessageTypes.None;
            HasErrorMessage = false;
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
            return RunWithMainContentBusyIndicatorAsync(async () =>
            {
                await ResetAsync().ConfigureAwait(false);
                MessageInput = messageText;
                if (!string.IsNullOrWhiteSpace(patientId))
                {

                    await RunWithBusyIndicatorAsync(BusyControl.Overlay, () =>
                    {
                        BusyText = AppConstants.BusyOverlayMessages.LookingUpPatientDetails;
                        return Task.CompletedTask;
                    });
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
            if (patient is not null)
            {
                Logger.LoggerClass.Log(Logger.LogLevel.Info,
                    $"Recieved Patient Changed event with {nameof(patient.NhsId)}: {patient.NhsId}, {nameof(patient.ClinicalSystemId)}: {patient.ClinicalSystemId}, {nameof(patient.TelephoneNumber)}: {patient.TelephoneNumber}");

                // To refresh preferred contact method
                this.RefreshPreferredContactMethod();
            }
        }

        /// <summary>
        /// Determines if email view is disabled
        /// </summary>
        public bool IsDisabled => false;

        private bool HasAttachment
        {
            get { return Attachments.Count(a => a is not null) > 0; }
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
            SendMessageParameters sendEmailParameters = (SendMessageParameters)sendMessageParams;

            ClinicalSystemPatientIdResponse psUrNumber = CurrentPatientResponse?.ClinicalSystemPatientIdResponse is ClinicalSystemPatientIdResponse { CallResult: CALL_RESULT.SUCCESSFUL }
                ? new(CurrentPatientResponse.ClinicalSystemPatientIdResponse.Value, null, sendEmailParameters.CidrPolicyIsOkToProceed, sendEmailParameters.CidrPolicyIsOkToProceed, sendEmailParameters.CidrPolicyIsOkToProceed)
                : new(CALL_RESULT.FAILED, Settings.Default.GetSettingValue<ClinicalSystem>(SettingName.ClinicalSystem).GetUrNumberFromNhsNumber(CurrentPatientResponse.Value.NhsNumber), null, null, null);


            var result = new ProcessMessageRequestInfo();

            result.SetMainText(string.IsNullOrWhiteSpace(MessageInput));
            result.SetMessageText(sendEmailParameters.MessageText);
            result.SetIsConsentGiven(isConsentGiven);
            result.SetSendRequested(sendEmailParameters.SendRequested);
            result.SetIsLastSendSuccessful(sendEmailParameters.IsLastSendSuccessful);
            result.SetAttachments(HasAttachment ? string.Join("\n", Attachments.OfType<IFileSystemAttachment>().Select(a => a.FilePath)) : Settings.Default.GetSettingValue<string>(SettingName.SEMNoAttachmentsText));
            result.SetPatientContactChannel(PatientContactChannel.Email);
            result.SetRecipientNumber(RecipientAddressSelectionViewModel.SelectedRecipientAddress.FindString());

            result.SetMandatoryRisk(MandatoryRisk);
            result.SetIsDisabled(IsDisabled ? true : false);
            result.SetPsUrNumber(psUrNumber);
            result.SetMessageType(MessageType.EMS);

            result.SetMessageTime(GetMessageTimeToUse(messageTime));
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
            sendEmailParameters.SendRequested = true;
            Recipients = new List<Recipient>() { RecipientAddressSelectionViewModel.SelectedRecipientAddress };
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

            BusyText = AppConstants.BusyOverlayMessages.UploadingMessage;

            using var cts = new CancellationTokenSource();
            (Task<string> Task, Task NotificationTask) messageSendTask = default;
            var emailsRequest = new Email(MessageInput) { AttachmentList = new(MessageAttachmentGeneratorService.GenerateAttachments(Attachments)), Subject = Subject, ApiUser = Settings.Default.GetSettingValue<string>(SettingName.EvlatorApiUser), AdminPanelId = int.Parse(Settings.Default.AdminPanelId), SenderIdentifier = Settings.Default.UseTppEmailBody ? Const.TPPSEM : Const.EMISSEM, CreateEmailPatientHistoryEvent = Settings.Default.CreateEmailPatientHistoryEvent, GPOrgId = Settings.Default.GPOrgId??0 };
            try
            {
                Subscribe(ClinicalSystemNotificationType.ErrorOccurred, ErrorOccurredInAnotherThread);
                Subscribe(ClinicalSystemNotificationType.CorrectPatientNotify, CorrectPatientNotifyFromAnotherThread);

                var (cidrResult, cancelled) = await CidrManager.VerifyCidrAsync(sendMessageParameters, PatientContactChannel.Email);
                if (cidrResult is CidrResult.VerificationFailed or CidrResult.NotAllowed)
                {
                    PeminderActionSender.Instance.SetPeminderStatus(PeminderStatus.Off);
                }
                else if (cancelled is false)
                {
                    await DisplayMessageWithComplexResultAsync(messageSendTask.Task).ConfigureAwait(true);
                }
            }
            catch (HttpRequestException ex)
            {
                HandleServerErrorState(ex);
            }
            

        }

        /// <summary>
        /// Perform sending request to clinical system
        /// </summary>
        /// <param name="sendMessageParameters">Send message parameters</param>
        /// <returns>Message id</returns>
        private Task<string> SendMessageAsync(SendMessageParameters sendMessageParameters)
        {
            return Task.FromResult(string.Empty);
        }

        private string GetMessageTextForPatientRecord()
        {
            return string.Join("\n",
                    "Subject:",
                    Subject,
                    "Message:",
                    MessageInput);
        }

        /// <summary>
        /// Process message attachments
        /// </summary>
        /// <param name="messageId">Message unique identifier</param>
        /// <param name="sendMessageParameters">Email parameters</param>
        /// <returns>Task</returns>
        private async Task ProcessAttachment(string messageId, SendMessageParameters sendMessageParameters)
        {
            var attachmentsList = MessageAttachmentGeneratorService.GenerateAttachments(Attachments);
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

            await new SynchronizationContextRemover();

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
            await UpdateMessageRecordClinicalNotesAsync(
                ClinicalSystem,
                messageId,
                sendMessageParameters,
                attachments,
                containsSelfbookLink,
                GetMessageTextForPatientRecord(),
                patientContactChannel);
        }

        /// <summary>
        /// Gets owning window of a channel view model
        /// </summary>
        public override Window OwningWindow
        {
            get => base.OwningWindow;
            set
            {
                base.OwningWindow = value;
                _attachmentSelector.OwningWindow = value;
                _messageSentViewModel.OwningWindow = value;
            }
        }

        private string CreateTemporaryAttachmentFolder(string directory, Guid id)
        {
            try
            {

                if (!Directory.Exists(directory))
                {
                    _ = Directory.CreateDirectory(directory);
                }
                if (!Directory.Exists(Path.Combine(directory, $"{id}")))
                {
                    _ = Directory.CreateDirectory(Path.Combine(directory, $"{id}"));
                }

                return Path.Combine(directory, $"{id}");
            }
            catch (Exception ex)
            {
                _logger.Exception(ex, MethodBase.GetCurrentMethod().DeclaringType.Namespace,
                    MethodBase.GetCurrentMethod().Name);
                throw ex;
            }

        }

        private async void StartBackgroundWork(object state)
        {

        }
    }
}
