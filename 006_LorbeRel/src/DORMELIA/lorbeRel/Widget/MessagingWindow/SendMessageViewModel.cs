/*
 * Drives the send-message screen for a patient conversation. It decides which reply, attachment
 * and selfbook actions are enabled, picks the appendix text and whether to include it, and builds
 * a ProcessMessageRequestInfo from the screen's state when a message is sent or scheduled.
 * Prepopulate and ResetAsync both go through LoadPatientId, with reset passing blank message
 * fields. Attachment events add items to MessageInputViewModel, recompute
 * PatientQuestionnaireRequired from FileRequiresPQ and notify listeners. The OwningWindow setter
 * passes the window on to the child view models, so those must be assigned before a window is set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using TordeNia.DataAccess.talnoVikApi;
using CALL_RESULT = TordeNia.Common.CALL_RESULT;
using System.Collections.Generic;
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.ClinicalSystems;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Common.Enums;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.UserConfirmation;
using TordeNia.Widget.MessagingWindow.ClinicalSystems;
using TordeNia.Widget.MessagingWindow.HowCanIHelpYou;
using TordeNia.Widget.MessagingWindow.PatientQuestionnaireSelection.TemplateSelection;
using TordeNia.Widget.MessagingWindow.PatientQuestionnaireSelection.TemplatePreview;

#nullable enable

namespace TordeNia.Widget.MessagingWindow
{
    public partial class SendMessageViewModel : SendMessageViewModelBase, ISendMessageViewModel
    {
        /// <summary>
        /// Shows the maximum-attachment and duplicate-file warnings raised in the attachment
        /// handler.
        /// </summary>
        private readonly IUserConfirmationProvider _userConfirmationProvider;
        /// <summary>
        /// Supplies the file paths (FilePath, NHSAdviceFilePath) that the attachment handlers read,
        /// and receives the owning window.
        /// </summary>
        private readonly IAttachmentSelector _attachmentSelector;

        /// <summary>
        /// Source of the app and email appendix texts chosen by the Appendix property.
        /// </summary>
        private MessageAppendixTemplates _messageAppendixTemplates;

        /// <summary>
        /// Passes every argument unchanged to LoadPatientId, the same loader ResetAsync uses with
        /// blank message fields.
        /// </summary>
        public async Task Prepopulate(
            string? patientId,
            string? messageText,
            string originalMessageId,
            string originalMessageDate,
            bool? replyRequested,
            int? pqTemplateId,
            ConversationSelfbook? selfbook)
        {
            await LoadPatientId(patientId, messageText, originalMessageId, originalMessageDate, replyRequested, pqTemplateId, selfbook);
        }

        /// <summary>
        /// Both child view models are dereferenced with ! in the OwningWindow setter, so setting a
        /// window while either is null throws.
        /// </summary>
        private IScheduleDateTimeSelectorViewModel? _scheduleDateTimeSelectorViewModel;
        private MessageSentViewModel? _messageSentViewModel;

        public override Window OwningWindow
        {
            get => base.OwningWindow;
            // Pushes the same window to the preview handler, the attachment selector and both
            // child view models, keeping them in step with the base value.
            set
            {
                base.OwningWindow = value;
                PreviewHandler.OwningWindow = value;
                _attachmentSelector.OwningWindow = value;
                _scheduleDateTimeSelectorViewModel!.OwningWindow = value;
                _messageSentViewModel!.OwningWindow = value;
            }
        }

        /// <summary>
        /// Enabled when editable and either the message is not from the patient or its original
        /// type is Unknown; for example, a patient message whose original type is App leaves it
        /// disabled.
        /// </summary>
        public bool IsReplyCheckBoxEnabled => !ReadOnly && (!IsMessageSentByPatient || OriginalMessageType == OriginalMessageType.Unknown);

        /// <summary>
        /// Also capped by IM1MaxAttachments: with a limit of 5 and 5 attachments, 5 &lt; 5 is false
        /// and the button disables.
        /// </summary>
        public bool IsAttachmentButtonEnabled =>
            !ReadOnly && !IsMessageSentByPatient && AttachmentUploadViewModel.Attachments.Count < FeatureFlags.IM1MaxAttachments && OriginalMessageType == OriginalMessageType.Unknown;

        public bool IsNHSAdviceAttachmentButtonEnabled =>
            !ReadOnly && OriginalMessageType == OriginalMessageType.Unknown;

        /// <summary>
        /// Besides an editable, non-patient, new message, this needs the clinical system's selfbook
        /// method to be ASite.
        /// </summary>
        public bool IsAttachSelfbookLinkEnabled =>
            !ReadOnly && !IsMessageSentByPatient && ClinicalSystemSelfbookUtilities.GetSelfbookMethod(Clinicalsystem) == SelfbookMethod.ASite && OriginalMessageType == OriginalMessageType.Unknown;

        /// <summary>
        /// Returns from the schedule picker by loading the edit-message carousel entry, reparenting
        /// it to this view model and only then showing it, so the view model that was just loaded
        /// is the one displayed.
        /// </summary>
        public void ScheduleDateTimeSelectorViewModel_BackButtonClicked(object sender, EventArgs e)
        {
            LoadCarouselViewModel(Strings.IEditMessageBackNavigationScheduleDateViewModelKey);
            SetCarouselParent(this);
            ShowCarouselViewModel();
        }

        public ICommand AttachFileFromDesktopCommand { get; }

        public ICommand AttachFileFromClinicalSystemCommand { get; }

        public ICommand AttachLinkFromNHSCommand { get; }

        public ICommand AttachSelfbookLinkCommand { get; }

        public ICommand ImproveWithAICommand { get; }

        /// <summary>
        /// Gathers the appendix, contact preference, scheduled time and clinical-system patient id
        /// into a request through CreateSendMessageRequest.
        /// </summary>
        private async Task ExecuteSendMessageLaterAsync()
        {
            var appendix = Appendix;
            var includeAppendix = IncludeAppendixInMessage;

            // Without shutter access the no-contact preference is forced to false instead of being
            // read from NoContactFromGP.
            bool? acceptNoContact = HasShutterAccess ? NoContactFromGP : false;

            // A time exists only while the carousel shows the schedule selector. Subtracting the
            // offset shifts the picked time back; for example, 14:00 with a +01:00 offset becomes
            // 13:00.
            var messageTime = (CarouselViewModel as IScheduleDateTimeSelectorViewModel)?.MessageTime;
            if (messageTime.HasValue)
                messageTime = messageTime.Value.Add(-Arg.TimezoneOffset);

            ProcessMessageRequestInfo processMessageRequestInfo = new ProcessMessageRequestInfo();

            processMessageRequestInfo.MessageId = MessageId;
            processMessageRequestInfo.appendixValue = appendix;
            processMessageRequestInfo.IsMessageAppendixEnabled = includeAppendix;

            // With no cached clinical-system patient id, the id is looked up from Arg.PatientId.
            // Otherwise the cached id is wrapped in a synthetic OK response.
            ClinicalSystemPatientIdResponse replyInfo = ClinicalSystemPatientId == null ? await ServiceLocator.Resolve<IClinicalSystemMessagingApi>().CheckClinicalSystemPatientIdAsync(Arg.PatientId!) :
                new ClinicalSystemPatientIdResponse(CALL_RESULT.OK, ClinicalSystemPatientId ?? string.Empty);

            // A null OriginalAttachments is replaced by an empty list, so CreateSendMessageRequest
            // always receives a list.
            if (AttachmentUploadViewModel.OriginalAttachments == null)
            {
                AttachmentUploadViewModel.OriginalAttachments = new List<FileAttachment>();
            }

            processMessageRequestInfo.OriginalClinicalSystemMessageId = ReplyToEHRMessageID;
            processMessageRequestInfo.SendMessageRequest = CreateSendMessageRequest(ConversationID, this.IsUrgentMessage, this.Recipient, this.EHRConversationId, this.NHSNumber, this.AttachmentUploadViewModel.Attachments, this.AttachmentUploadViewModel.NHSAdviceAttachments, this.AttachmentUploadViewModel.OriginalAttachments,
                acceptNoContact, PatientQuestionnaireRequired, AreClinicalSystemGuiCommsEnabled, replyInfo, this.EditTextMessageViewModel.EditableText, Title, Surname, ConversationLinks, MessageId, messageTime, MessageType.Message, OriginalSelfbookLinkClicked, ClinicalSystemSelfbookUtilities.GetSelfbookMethod(Clinicalsystem), CareRequestHeader);

            // The lookup result also serves as the success flag.
            processMessageRequestInfo.MsgSuccess = replyInfo.result;
        }

        /// <summary>
        /// Builds the request from explicit send parameters rather than from the screen's state.
        /// Unless the patient lookup failed with ERROR_PATIENT_NOT_FOUND, the reply info comes from
        /// Arg; otherwise a not-found response is built that carries the failed id and the
        /// not-found message.
        /// </summary>
        [SuppressMessage("ReSharper", "RedundantArgumentDefaultValue")]
        protected override ProcessMessageRequestInfo GetProceedInfo(bool isConsentGiven, ISendMessageParams sendMessageParameters, DateTime? messageTime = default)
        {
            // The cast throws InvalidCastException if any other ISendMessageParams implementation
            // is passed.
            SendMessageParameters parameters = (SendMessageParameters)sendMessageParameters;

            ClinicalSystemPatientIdResponse replyInfo = PatientIdResult.result != CALL_RESULT.ERROR_PATIENT_NOT_FOUND ? Arg.ClinicalSystemPatientIdResponse :
                new ClinicalSystemPatientIdResponse(CALL_RESULT.ERROR_PATIENT_NOT_FOUND, Convert.ToString(PatientIdResult.ClinicalSystemPatientId), Strings.ClinicalSystemPatientNotFound);

            ProcessMessageRequestInfo processMessageRequestInfo = new();

            processMessageRequestInfo.MessageId = MessageInfo.Id.ToString();
            processMessageRequestInfo.OriginalClinicalSystemMessageId = parameters.OriginalClinicalSystemMessageId;

            processMessageRequestInfo.isConsentGiven = isConsentGiven;
            processMessageRequestInfo.IsMessageAppendixEnabled = parameters.IncludeAppendix;
            // When the appendix is included, file attachment names are listed one per line; for
            // example, a.pdf and b.png give "a.pdf\r\nb.png". Other attachment kinds are skipped,
            // and an excluded appendix gives an empty string.
            processMessageRequestInfo.appendixValue = parameters.IncludeAppendix ? string.Join("\r\n", parameters.Attachments.OfType<FileAttachment>().Select(fa => fa.FileName)) : string.Empty;
            processMessageRequestInfo.SelfbookMethod = ClinicalSystemSelfbookUtilities.GetSelfbookMethod(parameters.Clinicalsystem);
            processMessageRequestInfo.ClinicalSystemType = ClinicalSystemUtilities.GetClinicalSystemType(parameters.Clinicalsystem);
            processMessageRequestInfo.Recipient = parameters.Recipient;
            processMessageRequestInfo.MessageIsUrgent = parameters.MessageIsUrgent;
            processMessageRequestInfo.PatientId = Arg.PatientId;
            processMessageRequestInfo.ReplyInfo = replyInfo;
            processMessageRequestInfo.MessagingMethod = ClinicalSystemUtilities.GetMessagingMethod(parameters.Clinicalsystem);
            processMessageRequestInfo.MessageType = MessageType.Message;
            processMessageRequestInfo.MessageTime = ApplyTimezoneOffset(messageTime);
            processMessageRequestInfo.Links = parameters.Links;

            return processMessageRequestInfo;
        }

        /// <summary>
        /// Reloads the same patient with blank text and ids and no reply, questionnaire or
        /// selfbook, then clears the questionnaire flag.
        /// </summary>
        protected override async Task ResetAsync()
        {
            await LoadPatientId(PatientId, string.Empty, string.Empty, string.Empty, null, null, null);
            PatientQuestionnaireRequired = false;
        }

        /// <summary>
        /// Handlers for the template selection preview events toggle ShowPQPreview.
        /// </summary>
        private void TemplateSelectionViewModel_HidePQPreview(object? sender, EventArgs e)
        {
            ShowPQPreview = false;
        }

        private void TemplateSelectionViewModel_ShowPQPreview(object? sender, EventArgs e)
        {
            ShowPQPreview = true;
        }

        /// <summary>
        /// Recomputes the questionnaire requirement from attachment validation and the word count
        /// from the current document. Text input is locked only when a questionnaire is required
        /// and the feature flag is on, and only for a known patient id on a system other than
        /// VCS_Illusion; otherwise InputEnabled keeps its value.
        /// </summary>
        protected override void UpdatePatient()
        {
            PatientQuestionnaireRequired = AttachmentUploadViewModel.ValidateAttachments();

            FlowDocument document = GetDocument();
            UpdatePatientWordCount(document);

            if (ClinicalSystemPatientId != null)
            {
                if (Clinicalsystem != Strings.VCS_Illusion)
                {
                    EditTextMessageViewModel.InputEnabled = !(PatientQuestionnaireRequired && FeatureFlags.IM1PatientQuestionnairesEnabled);
                    UpdateCommandsCanExecute();
                }
            }
        }

        private void UpdateMessageInputAppendix()
        {
            MessageInputViewModel.Appendix = Appendix;
        }

        /// <summary>
        /// Checks run in priority order: patient-sent messages get no appendix, app users get the
        /// question or answer template unless automated replies are disabled, then a reply request
        /// gives the email question template, then disabled automated replies give a notice. For
        /// example, an app user with a reply requested and automated replies disabled falls past
        /// both app branches and gets the email question template.
        /// </summary>
        private string? Appendix
        {
            get
            {
                if (IsMessageSentByPatient)
                {
                    return null;
                }

                if (PatientHasApp && ReplyRequested && !AutomatedRepliesDisabled)
                {
                    return _messageAppendixTemplates.Question_App_Emis_Template;
                }

                if (PatientHasApp && !AutomatedRepliesDisabled)
                {
                    return _messageAppendixTemplates.Answer_App_Emis_Template;
                }

                if (ReplyRequested)
                {
                    return _messageAppendixTemplates.Question_Email_Emis_Template;
                }

                if (AutomatedRepliesDisabled)
                {
                    return Strings.SendMessageViewModelAutomatedRepliesDisabled;
                }

                return null;
            }
        }

        /// <summary>
        /// Maps the message origin to a feature flag, and patient-sent messages return at the first
        /// check. App originals use the question flag when a reply is requested and the answer flag
        /// otherwise, email originals use the email flag, and anything else gives false.
        /// </summary>
        private bool IncludeAppendixInMessage
        {
            get
            {
                if (IsMessageSentByPatient)
                {
                    return FeatureFlags.IM1MessageAppendixEnabled;
                }

                if (OriginalMessageType == OriginalMessageType.App && ReplyRequested)
                {
                    return FeatureFlags.IM1MessageAppendixAppQuestionEnabled;
                }

                if (OriginalMessageType == OriginalMessageType.App && IsMessageSentByPatient == false)
                {
                    return FeatureFlags.IM1MessageAppendixAppAnswerEnabled;
                }

                if (OriginalMessageType == OriginalMessageType.Email)
                {
                    return FeatureFlags.IM1MessageAppendixEmailEnabled;
                }

                if (IsMessageSentByPatient)
                {
                    return FeatureFlags.IM1MessageAppendix_ForwardedToGP_Enabled;
                }

                return false;
            }
        }

        /// <summary>
        /// At or above the limit, only a warning is shown and nothing is added. Otherwise, if more
        /// than one existing file attachment has the new file's byte length, a duplicate warning is
        /// shown and the file is not added. Matching is by size alone, so distinct files of equal
        /// length count as matches.
        /// </summary>
        private void AttachmentUploadViewModel_AttachmentChanged(object? sender, EventArgs e)
        {
            if (MessageInputViewModel.Attachments.OfType<FileAttachment>().Count() >= FeatureFlags.IM1MaxAttachments)
            {
                // The confirmation task is not awaited, so the handler carries on without waiting
                // for the user's answer.
                Task<bool> maxAttachmentsTask = _userConfirmationProvider.ConfirmAsync(this, Strings.MaximumAttachmentsReachedWarning1 + FeatureFlags.IM1MaxAttachments, Strings.MaximumAttachmentsReachedWarning2);
            }
            else
            {
                FileInfo file = new FileInfo(_attachmentSelector.FilePath);
                if (MessageInputViewModel.Attachments.OfType<FileAttachment>().Where(fa => fa.FileSize == file.Length).Count() > 1)
                {
                    Task<bool> doubleFileUploadTask = _userConfirmationProvider.ConfirmAsync(this, Strings.IdenticalFileUploadWarning1, Strings.MaximumAttachmentsReachedWarning2);
                    PatientQuestionnaireRequired = FileRequiresPQ;
                    return;
                }

                MessageInputViewModel.Attachments.Add(new FileAttachment(_attachmentSelector.FilePath));
            }

            // Reached after an add or a limit warning; the duplicate path returns before these
            // refreshes of the questionnaire flag, the appendix and the size listeners.
            PatientQuestionnaireRequired = FileRequiresPQ;
            UpdateMessageInputAppendix();
            AttachmentUploadViewModel_AttachmentsSizeChanged_Invoke(this);
            AttachmentUploadViewModel_AttachmentsSizeChanged_Invoke(this);
        }

        /// <summary>
        /// Adds the advice link from the selector's path with no limit or duplicate check,
        /// refreshes patient state through UpdatePatient, then raises the inline-changed
        /// notification with the NHS advice reason.
        /// </summary>
        private void AttachmentUploadViewModel_NHSAdviceAttachmentChanged(object? sender, EventArgs e)
        {
            PatientQuestionnaireRequired = FileRequiresPQ;
            MessageInputViewModel.NHSAdviceAttachments.Add(new NHSAdviceAttachment(_attachmentSelector.NHSAdviceFilePath));
            PatientQuestionnaireRequired = FileRequiresPQ;
            UpdatePatient();
            EditTextMessageViewModel_EditableInlinesChanged_Invoke(this, Strings.ReceivedMessageChangedNHSAdviceAttachments);
        }
    }
}
