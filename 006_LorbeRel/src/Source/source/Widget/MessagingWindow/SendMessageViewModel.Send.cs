/*
 * Builds a message's parameters from the window state, turns them into the facts for the pre-send
 * confirmation, and sends the message through the messaging repository. The remaining handlers
 * keep attachments, template, schedule and appendix in step. GetProceedInfo and
 * CreateSendMessageViewModel both cast their ISendMessageParams back to the SendMessageParameters
 * that SetMessageParametersFromViewModel builds, so they need that type. Template and attachment
 * handlers set shared fields, such as the selected template, additional code, optional note and
 * self-book appointment type, which the parameter builder reads. ContentViewModel switches between
 * this view model and the schedule selector, and choosing a schedule time sends at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.MessageDialogs;
using TordeNia.Widget.MessageTemplates;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// The send of the messaging window: the message's parameters from the window, the confirmation's facts,
    /// the send through the messaging repository and the handlers the window's parts raise.
    /// </summary>
    public partial class SendMessageViewModel
    {
        public bool CanSendMessage { get; set; } = true;

        /// <summary>
        /// This needs both the AI rewrite flag and a message text of 6 to 999 characters, as
        /// checked by CanExecuteImproveWithAI.
        /// </summary>
        public bool CanImproveWithAI => ShowAITextRewrite && CanExecuteImproveWithAI(null);

        public bool IsSelfbookAttachmentDisabled { get; set; }

        public bool ShowPQPreview { get; set; }

        public bool SaveToPatientRecord { get; set; } = true;

        /// <summary>
        /// The count comes from the message input and has no setter here, so
        /// RaiseAttachmentsChanged raises its change notice by hand.
        /// </summary>
        public int FileAttachmentCount => MessageInputViewModel.FileAttachmentCount;

        public bool ShowNhsSelectionButtonSpinner { get; set; }

        public bool ShowSelfbookSelectLinkButtonSpinner { get; set; }

        public bool IsAttachmentSelectorOpen { get; set; }

        private bool _isProgressVisible;

        public bool IsProgressVisible
        {
            get => _isProgressVisible;
            set => SetProperty(ref _isProgressVisible, value);
        }

        public override Window OwningWindow
        {
            get => base.OwningWindow;
            // Passes the owner on to the template selector, attachment selector, schedule selector
            // and sent view, so all four child parts get the same window; a new child part that
            // needs it must be added here.
            set
            {
                base.OwningWindow = value;
                TemplateSelectionViewModel.OwningWindow = value;
                _attachmentSelector.OwningWindow = value;
                _scheduleDateTimeSelectorViewModel.OwningWindow = value;
                _messageSentViewModel.OwningWindow = value;
            }
        }

        /// <summary>
        /// Fills the window for a reply or a resend from the in-tray.
        /// </summary>
        public Task Prepopulate(string patientId, string messageText, string originalMessageId, string originalMessageDate,
            bool? replyRequested, int? pqTemplateId, ConversationSelfbook selfbook)
        {
            // _isResend is true only when an original message id is given; null or empty leaves it
            // false.
            _isResend = !string.IsNullOrEmpty(originalMessageId);
            _originalMessageId = originalMessageId;
            _originalMessageDate = originalMessageDate;

            // A null replyRequested keeps the current reply setting instead of clearing it.
            IsPatientAllowedToReply = replyRequested ?? IsPatientAllowedToReply;
            // Empty or null text leaves whatever the input already holds.
            if (!string.IsNullOrEmpty(messageText))
            {
                MessageInputViewModel.MessageText = messageText;
            }

            // Template ids of zero or below are treated as no template.
            if (pqTemplateId.HasValue && pqTemplateId.Value > 0)
            {
                TemplateSelectionViewModel.PrePopulateTemplate(pqTemplateId.Value);
            }

            if (selfbook != null)
            {
                // The appointment type's value doubles as its display text, the slot keeps its id
                // with its name, and the attachment starts with an empty list of requested
                // clinicians.
                _selfbookAppointmentType = new TordeNia.DataAccess.Selfbook.SelfbookAppointmentType { Value = selfbook.AppointmentType, DisplayText = selfbook.AppointmentType };
                MessageInputViewModel.AddAttachment(new SelfbookAttachment
                {
                    SelfbookSlotType = new TordeNia.DataAccess.Selfbook.SlotType { Id = selfbook.SlotTypeId, FriendlyName = selfbook.SlotType },
                    RequestedClinicians = new List<int>()
                });
            }

            // All work here is synchronous; the completed task only fits the asynchronous
            // signature.
            return Task.CompletedTask;
        }

        public void CleanUp()
        {
            Dispose();
        }

        private SendMessageParameters SetMessageParametersFromViewModel()
        {
            // A patient picked in the window is preferred over the clinical system's current one;
            // when both are null, the clinical system id and the fallback patient id stay null.
            var patient = PatientDetailsSource.SelectedPatientUpdate ?? BuddyState.CurrentPatient;
            var selfbookAttachment = MessageInputViewModel.Attachments.OfType<SelfbookAttachment>().FirstOrDefault();

            // The patient id prefers SelectedPatientV2's id. Three texts are built from the same
            // full text: the sent one appends ProcessConditions output, the displayed one is the
            // bare text, and the record one appends ProcessSelfbook output. Only the first
            // self-book attachment supplies the slot and requested clinicians.
            return new SendMessageParameters
            {
                PatientClinicalSystemId = patient?.ClinicalSystemId,
                PatientId = PatientDetailsSource.SelectedPatientV2 != null ? PatientDetailsSource.SelectedPatientV2.id.ToString() : patient?.PatientId,
                Recipient = PatientDetailsViewModel,
                CustomMobileNumber = CustomMobileNumber,
                CustomEmailAddress = CustomEmailAddress,
                PatientNameAgeGender = PatientDetailsViewModel.PatientNameAgeGender,
                MessageTextForSending = string.Concat(MessageInputViewModel.FullText, ProcessConditions(MessageInputViewModel)),
                MessageTextForDisplay = MessageInputViewModel.FullText,
                MessageTextForPatientRecord = string.Concat(MessageInputViewModel.FullText, ProcessSelfbook(MessageInputViewModel)),
                ScheduledDateTime = ScheduledDateTime,
                AdditionalCode = _additionalCode,
                OptionalNote = _optionalNote,
                PqTemplateId = PqTemplateId,
                TemplateId = TemplateId,
                HasAttachment = FileAttachmentCount > 0,
                Attachments = MessageInputViewModel.Attachments.ToList(),
                HasSelfbookLink = selfbookAttachment != null,
                SelfbookSlot = selfbookAttachment?.SelfbookSlotType,
                SelfbookAppointmentType = _selfbookAppointmentType,
                DoesPhoneNumberMatch = DoesPhoneNumberMatch,
                DoesEmailMatch = DoesEmailMatch,
                RequestedClinicians = selfbookAttachment?.RequestedClinicians,
                AddConversationToRecord = SaveToPatientRecord
            };
        }

        protected override ProcessMessageRequestInfo GetProceedInfo(bool isConsentGiven, ISendMessageParams sendMessageParameters, DateTime? messageTime = null)
        {
            // The cast requires the SendMessageParameters built above; any other
            // ISendMessageParams throws InvalidCastException.
            var parameters = (SendMessageParameters)sendMessageParameters;
            var clinicalSystemName = BuddyState.ClinicalSystemName;

            // A match flag only counts for the channel in use: for an Email patient
            // DoesPhoneNumberMatch is always true, and for SMS DoesEmailMatch is. A given
            // messageTime overrides the scheduled time in the out-of-hours check. Only
            // IFileSystemAttachment items give names to AttachmentName, joined as "a.pdf, b.png".
            return new ProcessMessageRequestInfo
            {
                PatientNhsNumber = PatientDetailsSource.SelectedPatientUpdate?.NhsNumber,
                PatientClinicalSystemId = parameters.PatientClinicalSystemId,
                IsConsentGiven = isConsentGiven,
                HasAttachment = parameters.HasAttachment,
                AttachmentName = string.Join(", ", parameters.Attachments.OfType<IFileSystemAttachment>().Select(a => a.AttachmentInfo.Name)),
                PatientContactChannel = PatientDetailsViewModel.PatientContactChannel,
                CustomPatientEmail = parameters.CustomEmailAddress,
                PatientContactDetails = PatientDetailsViewModel.PatientContactDetails,
                DoesPhoneNumberMatch = PatientDetailsViewModel.PatientContactChannel != PatientContactChannel.SMS || parameters.DoesPhoneNumberMatch,
                DoesEmailMatch = PatientDetailsViewModel.PatientContactChannel != PatientContactChannel.Email || parameters.DoesEmailMatch,
                ClinicalSystemState = new ClinicalSystemStateResponse(BuddyState.ClinicalSystemState, clinicalSystemName),
                CurrentPatientId = new ClinicalSystemPatientIdResponse(
                    BuddyState.ClinicalSystem?.Patient != null ? CALL_RESULT.OK : CALL_RESULT.NO_PATIENT_SELECTED,
                    BuddyState.ClinicalSystem?.Patient?.ClinicalSystemId, clinicalSystemName),
                RecipientIdentityText = parameters.PatientNameAgeGender,
                MessageType = MessageType.ClinicianToPatient,
                IsOutOfHours = IsMesageTimeOutOfHours(messageTime ?? parameters.ScheduledDateTime),
                SelfbookSlotType = parameters.SelfbookSlot
            };
        }

        /// <summary>
        /// Sends the message (a self-book message when it holds a self-book link), releases it once its attachments
        /// are uploaded and has it saved to the patient record.
        /// </summary>
        private async Task<string> CreateSendMessageViewModel(ISendMessageParams sendMessageParams)
        {
            // The same cast as in GetProceedInfo applies here.
            var parameters = (SendMessageParameters)sendMessageParams;
            var files = parameters.Attachments.OfType<IFileSystemAttachment>().Select(a => a.AttachmentInfo).ToList();
            // The channel is passed by its enum name, such as SMS or Email.
            var preferredChannel = parameters.Recipient.PatientContactChannel.ToString();

            string messageId;
            // A self-book send takes no files, reply flag, template, code, email or note; those go
            // only with the ordinary send. Null requested clinicians become an empty list.
            if (parameters.HasSelfbookLink)
            {
                messageId = await _messagingRepository.SendSelfbookMessageAsync(parameters.PatientId, parameters.MessageTextForSending,
                    parameters.CustomMobileNumber, SaveToPatientRecord, parameters.SelfbookSlot, parameters.SelfbookAppointmentType,
                    preferredChannel, parameters.RequestedClinicians ?? new List<int>(), parameters.ScheduledDateTime);
            }
            else
            {
                // With no files, null is passed instead of an empty list.
                messageId = await _messagingRepository.SendMessageAsync(parameters.PatientId, parameters.MessageTextForSending,
                    parameters.AdditionalCode, IsPatientAllowedToReply, files.Count > 0 ? files : null, parameters.PqTemplateId,
                    parameters.TemplateId, parameters.CustomMobileNumber, parameters.CustomEmailAddress, parameters.OptionalNote,
                    SaveToPatientRecord, preferredChannel, parameters.ScheduledDateTime);

                // A message with files is marked ready only after the send has returned its id; a
                // message without files, or a self-book message, is never marked.
                if (files.Count > 0)
                {
                    await _messagingRepository.MarkAsReadyToSendAsync(messageId);
                }
            }

            // The record save is started and not awaited, so the id returns without waiting for
            // it. The save is skipped when saving is off or the clinical system is unavailable.
            if (SaveToPatientRecord && BuddyState.IsClinicalSystemAvailable)
            {
                // Each file is passed on as its name with its full path.
                _ = UpdateClinicalSystemInBackground(parameters, messageId,
                    files.Select(f => new AttachmentUploadRecord(f.Name, f.FullName)).ToList());
            }

            return messageId;
        }

        private MessageSentViewModel CreateMessageSentViewModel(SendMessageParameters sendMessageParameters)
        {
            // The patient name text fills both of the first two arguments, and an empty string the
            // fifth.
            _messageSentViewModel.RefreshData(sendMessageParameters.PatientNameAgeGender, sendMessageParameters.PatientNameAgeGender,
                PatientDetailsViewModel.PatientContactDetails, sendMessageParameters.MessageTextForDisplay, string.Empty,
                PatientDetailsViewModel.PatientContactChannel, sendMessageParameters.ScheduledDateTime);
            return _messageSentViewModel;
        }

        private Task ExecuteScheduleMessageAsync()
        {
            // The selector's date and time are reset each time it opens, so an earlier choice does
            // not carry over.
            _scheduleDateTimeSelectorViewModel.ResetDateAndTime();
            WindowTitle = "Schedule message";
            ContentViewModel = _scheduleDateTimeSelectorViewModel;
            return Task.CompletedTask;
        }

        private void TemplateSelectionViewModel_TemplateChanged(object sender, IMessageTemplate template)
        {
            // Code and note are cleared first, so switching to a non-custom template, or to none,
            // drops those of the previous template.
            _selectedTemplate = template;
            _additionalCode = null;
            _optionalNote = null;

            if (template == null)
            {
                return;
            }

            if (template is ICustomMessageTemplate customTemplate)
            {
                // An empty code gives no coded term, while the note is copied as it is.
                _additionalCode = string.IsNullOrEmpty(customTemplate.code) ? null : new CodedTerm { Code = customTemplate.code, Term = customTemplate.term };
                _optionalNote = customTemplate.note;
            }

            // A template whose canReply is null keeps the current reply setting.
            IsPatientAllowedToReply = template.canReply ?? IsPatientAllowedToReply;
            // A greeting is added only when the selected patient has a date of birth; it is then
            // joined to the body with a <br>, giving greeting<br>body.
            var greeting = PatientDetailsSource.SelectedPatientUpdate?.DateOfBirth != null ? GetGreetingText() : string.Empty;
            MessageInputViewModel.ApplyMarkup(string.IsNullOrEmpty(greeting) ? template.body : greeting + "<br>" + template.body);
            ResetMessageText();
        }

        private void TemplateSelectionViewModel_ShowPQPreview(object sender, EventArgs e)
        {
            // The change notice is raised here explicitly for the view; the hide handler below
            // does the same.
            ShowPQPreview = true;
            OnPropertyChanged(nameof(ShowPQPreview));
        }

        private void TemplateSelectionViewModel_HidePQPreview(object sender, EventArgs e)
        {
            ShowPQPreview = false;
            OnPropertyChanged(nameof(ShowPQPreview));
        }

        private void ScheduleDateTimeSelectorViewModel_BackButtonClicked(object sender, EventArgs e)
        {
            WindowTitle = "Send message";
            // Going back restores this view model as content and leaves ScheduledDateTime as it
            // was.
            ContentViewModel = this;
        }

        private async void SheduleDateTimeSelectorViewModel_ScheduleButtonClicked(object sender, ScheduleMessageEventArgs e)
        {
            // The schedule time is stored and the message view restored before the send, so the
            // send reads the chosen time.
            ScheduledDateTime = e.ScheduleTime;
            WindowTitle = "Send message";
            ContentViewModel = this;
            await ExecuteSendMessageAsync();
        }

        private void AttachmentUploadViewModel_AttachmentChanged(object sender, EventArgs e)
        {
            // The selector holds the chosen file's info, which is read when its event fires.
            MessageInputViewModel.AddAttachment(new FileAttachment { AttachmentInfo = _attachmentSelector.AttachmentInfo });
            RaiseAttachmentsChanged();
        }

        private void AttachmentUploadViewModel_NHSAdviceAttachmentChanged(object sender, EventArgs e)
        {
            // The spinner stops once the NHS advice choice has arrived.
            ShowNhsSelectionButtonSpinner = false;
            MessageInputViewModel.AddAttachment(new NHSAdviceAttachment { ConditionInfo = _attachmentSelector.ConditionInfo });
            RaiseAttachmentsChanged();
        }

        private void MessageInputViewModel_DeleteAttachmentRequested(object sender, Guid e)
        {
            // The attachment is looked up before deletion so self-book details can be cleared when
            // it is a self-book link; an unknown id finds null and clears nothing.
            var attachmentToDelete = MessageInputViewModel.Attachments.FirstOrDefault(a => a.Id == e);
            if (attachmentToDelete is SelfbookAttachment)
            {
                ClearSelfbookDetails();
            }

            MessageInputViewModel.DeleteAttachment(e);
            RaiseAttachmentsChanged();
        }

        private void MessageInputViewModel_EditAttachmentRequested(object sender, Guid e)
        {
            // Only self-book links are editable; an edit request for any other attachment is
            // ignored.
            if (MessageInputViewModel.Attachments.FirstOrDefault(a => a.Id == e) is SelfbookAttachment)
            {
                _attachmentSelector.EditSelfbookLink(e);
            }
        }

        private void ExecuteAttachFileFromDesktop(object obj)
        {
            _attachmentSelector.AttachFileFromDesktop(FileAttachmentCount, MessageInputViewModel.MaxFileAttachments);
        }

        private void ExecuteAttachFileFromClinicalSystem(object obj)
        {
            var patient = PatientDetailsSource.SelectedPatientUpdate;
            _attachmentSelector.AttachFileFromClinicalSystem(patient?.FullName, patient?.ClinicalSystemId, FileAttachmentCount, MessageInputViewModel.MaxFileAttachments);
        }

        private bool CanExecuteImproveWithAI(object arg)
        {
            var text = MessageInputViewModel.MessageText;
            // Text of 6 to 999 characters qualifies: 5 characters fails, 6 passes, 1000 fails.
            return !string.IsNullOrEmpty(text) && text.Length > 5 && text.Length < 1000;
        }

        private void UpdateAttachmentRecordType()
        {
            // Until the appendix templates are available, the appendix is left unchanged.
            if (_messageAppendixTemplates == null)
            {
                return;
            }

            // With reply allowed and one file this gives ReplyAndAttachment; with neither it gives
            // null.
            MessageInputViewModel.Appendix = _messageAppendixTemplates.For(IsPatientAllowedToReply, FileAttachmentCount > 0);
        }

        private void RaiseAttachmentsChanged()
        {
            // Every attachment change runs this: requery counts, pick the appendix, notify the
            // count, then let SendMessageCommand recheck whether it can run.
            MessageInputViewModel.RequeryAttachmentCountInfo();
            UpdateAttachmentRecordType();
            OnPropertyChanged(nameof(FileAttachmentCount));
            SendMessageCommand.RaiseCanExecuteChanged();
        }

        private void ClearSelfbookDetails()
        {
            // Both the selector's link and the stored appointment type are cleared, so a later
            // send carries no stale self-book type.
            _attachmentSelector.ClearSelfbookLink();
            _selfbookAppointmentType = null;
        }

        private void ResetTemplateState()
        {
            _selectedTemplate = null;
            // Clearing the template also turns replies off.
            IsPatientAllowedToReply = false;
        }

        private void RaisePatientSelected() => OnPropertyChanged(nameof(PatientDetailsViewModel));

        private void RaisePatientClinicalSystemChanged() => OnPropertyChanged(nameof(PatientDetailsSource));

        private void RaisePatientHasChanged() => SendMessageCommand.RaiseCanExecuteChanged();

        private void ShowSendError(Exception exception)
        {
            // The user sees the exception message, and the full exception text is passed as
            // details.
            DialogHandler.DisplayErrorMessage("Send message", "The message could not be sent: " + exception.Message, exception.ToString(),
                string.Empty, string.Empty, OwningWindow);
        }
    }
}
