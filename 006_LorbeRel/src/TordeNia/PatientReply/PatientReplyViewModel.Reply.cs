/*
 * Prepares and sends a reply to the patient of a triage request. The typed text is joined to a
 * practice appendix that depends on whether the patient may reply and whether files are attached,
 * and the result is FullText. FullText is validated after each edit and each attachment change.
 * PresentViewState shows one step at a time: message input, SMS consent for a patient excluded
 * from sending, saving files to the clinical record, an out-of-hours confirm step, or progress.
 * Attachment commands set _isDisabled while the selector is open, and the selector's events clear
 * it again.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.Patient;

namespace TordeNia.Widget.InTray.Triage
{
    /// <summary>
    /// The reply to a triage request's patient: its text, the appendix the practice adds, its attachments, the patient's
    /// SMS consent, and the send through the in-tray.
    /// </summary>
    public partial class PatientReplyViewModel
    {
        private string _patientName;
        private string _patientDateOfBirth;
        private string _progressText;

        public ObservableCollection<RichText> AppendixTemplates { get; }

        public bool IsPatientAllowedToReply
        {
            get => _isPatientAllowedToReply;
            set
            {
                SetProperty(ref _isPatientAllowedToReply, value);
                // Appendix depends on this flag, so the binding is told to re-read Appendix as
                // well.
                OnPropertyChanged(nameof(Appendix));
            }
        }

        public string PatientReplyText
        {
            get => _patientReplyText;
            set
            {
                SetProperty(ref _patientReplyText, value);
                // Validation runs after the new value is stored, so the error flag, the status
                // text and FullText all reflect that value.
                ValidateInput();
            }
        }

        /// <summary>
        /// Appendix is null until the templates have loaded or when the practice has none; FullText
        /// is then the reply text alone.
        /// </summary>
        public string Appendix => _messageAppendixTemplates?.For(IsPatientAllowedToReply, HasFileAttachments);

        /// <summary>
        /// If the reply is "See you at 10" and the appendix is "Do not reply", FullText is "See you
        /// at 10", then _newLine, then "Do not reply".
        /// </summary>
        public string FullText => string.IsNullOrEmpty(Appendix) ? PatientReplyText : PatientReplyText + _newLine + Appendix;

        public bool HasInputError
        {
            get => _hasInputError;
            private set => SetProperty(ref _hasInputError, value);
        }

        public string InputStatus
        {
            get => _inputStatus;
            private set => SetProperty(ref _inputStatus, value);
        }

        /// <summary>
        /// The button turns off once the number of file attachments reaches the maximum, for
        /// example 3 of 3.
        /// </summary>
        public bool IsAttachmentButtonEnabled => FileAttachmentCount < MaxFileAttachments;

        public bool IsNHSAdviceAttachmentButtonEnabled => !HasNHSAdvice;

        /// <summary>
        /// This is a second name for PatientPhoneNumber and reads and writes the same value.
        /// </summary>
        public string MobileNumber
        {
            get => PatientPhoneNumber;
            set => PatientPhoneNumber = value;
        }

        public string PatientName
        {
            get => _patientName;
            set => SetProperty(ref _patientName, value);
        }

        public string PatientDateOfBirth
        {
            get => _patientDateOfBirth;
            set => SetProperty(ref _patientDateOfBirth, value);
        }

        public string ProgressText
        {
            get => _progressText;
            private set => SetProperty(ref _progressText, value);
        }

        private void NotifyPropertyChanged(object sender, string propertyName) => OnPropertyChanged(propertyName);

        /// <summary>
        /// An empty property name tells WPF bindings that every property has changed.
        /// </summary>
        private void NotifyAllPropertiesChanged(object sender) => OnPropertyChanged(string.Empty);

        private void NotifyPatientChanged(PatientUpdate patient) => OnPropertyChanged(string.Empty);

        private void LogException(Exception ex, string where) => _logger.Error(ex, where);

        /// <summary>
        /// A reply that is empty or only whitespace counts as an error. Otherwise the status counts
        /// the characters of FullText, so the separator and the appendix add to the count.
        /// </summary>
        private void ValidateInput()
        {
            HasInputError = string.IsNullOrWhiteSpace(PatientReplyText);
            InputStatus = HasInputError ? "Type a reply to the patient." : $"{FullText.Length} characters";
            OnPropertyChanged(nameof(FullText));
        }

        /// <summary>
        /// This is async void, so nothing awaits it; exceptions are caught here and logged. The
        /// practice info is fetched on a thread-pool thread, and the continuation then sets the
        /// templates and notifies Appendix.
        /// </summary>
        private async void LoadAppendixTemplates()
        {
            try
            {
                var practiceInfo = await Task.Run(() => _connectRepository.GetPracticeInfo(_buddyState.LoggedInToken));
                // If either the practice info or its settings is null, the templates become null,
                // and so does Appendix.
                _messageAppendixTemplates = practiceInfo?.GlobalSystemSettings?.Appendices;
                OnPropertyChanged(nameof(Appendix));
            }
            catch (Exception ex)
            {
                LogException(ex, nameof(LoadAppendixTemplates));
            }
        }

        private void InitialisePatientDetails(PatientUpdate patient)
        {
            PatientPhoneNumber = patient.MobileNumber;
        }

        /// <summary>
        /// The draft text, the reply permission and the attachments are cleared before the patient
        /// is reloaded, so nothing from an earlier reply remains. Clearing the text also sets
        /// HasInputError to true through validation.
        /// </summary>
        private async Task RefreshPatientState()
        {
            PatientReplyText = string.Empty;
            IsPatientAllowedToReply = false;
            Attachments.Clear();
            await RefreshPatientDetails(_patientDetailsSource.SelectedPatientUpdate ?? _buddyState.CurrentPatient);

            var patient = _patientDetailsSource.SelectedPatientV2;
            // PatientId is a string, so the ids are compared as strings. The SMS consent step
            // appears only when the selected patient is this reply's patient and is excluded from
            // sending.
            if (patient != null && patient.id.ToString() == PatientId && patient.excludeSending)
            {
                PresentViewState(smsConsent: true);
                return;
            }

            PresentViewState(messageInput: true);
        }

        private async Task RefreshPatientDetails(PatientUpdate patient)
        {
            // Refreshes the details source first, so UpdatePatientDetalis copies the new details.
            await _patientDetailsSource.RefreshAsync(false);
            UpdatePatientDetalis();
        }

        private void PresentReadOnlyViewState() => PresentViewState();

        private void PresentProgressViewState(string text, bool isError, bool canClose)
        {
            // The message is set before the progress view is shown, so the view never appears with
            // old text.
            ProgressText = text;
            PresentViewState(progress: true);
        }

        /// <summary>
        /// Every flag that is not passed is set to false, so a call shows only the views it names;
        /// with no arguments, every view is hidden.
        /// </summary>
        private void PresentViewState(bool messageInput = false, bool readyToSend = false, bool smsConsent = false, bool saveAttachments = false, bool progress = false)
        {
            MessageInputVisible = messageInput;
            ReadyToSendVisible = readyToSend;
            SmsConsentVisible = smsConsent;
            SaveAttachmentsVisible = saveAttachments;
            ProgressVisible = progress;
        }

        /// <summary>
        /// Sending is blocked while a send is running or an attachment picker is open, while the
        /// text is blank, and when there is no conversation.
        /// </summary>
        private bool CanExecuteSendPatientReply() => !_isDisabled && !HasInputError && ConversationId != null;

        private bool CanExecuteConfirmSend() => CanExecuteSendPatientReply();

        /// <summary>
        /// The checks run in order. Files plus an available clinical system lead to the save step
        /// first, and that step then sends directly without the out-of-hours confirm. Out of hours,
        /// a reply without that save step goes to the confirm view. Otherwise the reply is sent at
        /// once.
        /// </summary>
        private void InvokeSendPatientReply()
        {
            if (HasFileAttachments && _buddyState.IsClinicalSystemAvailable)
            {
                PresentViewState(saveAttachments: true);
            }
            else if (_buddyState.IsRunningOutOfHours)
            {
                PresentViewState(readyToSend: true);
            }
            else
            {
                InvokeConfirmSend();
            }
        }

        /// <summary>
        /// _isDisabled blocks a second send while this one runs, and the finally block clears it
        /// whether the send succeeds or fails. On success the progress view stays up and the send
        /// event is raised. On failure the error message is shown in the progress view.
        /// </summary>
        private async void InvokeConfirmSend()
        {
            _isDisabled = true;
            PresentProgressViewState("Sending the reply...", false, false);
            try
            {
                var files = Attachments.OfType<FileAttachment>().Select(a => a.AttachmentInfo.FullName).ToList();
                // Each NHS advice link goes on its own line after FullText, so after the appendix:
                // "Hi" with two links gives "Hi", then a newline and the first link, then a
                // newline and the second link.
                var links = string.Concat(Attachments.OfType<NHSAdviceAttachment>().Select(a => _newLine + a.ConditionInfo.FormattedUrl(_endPoints)));
                await _orchestrator.ReplyToTriagePatient(ConversationId, FullText + links, IsPatientAllowedToReply, files);
                PatientReplyRequestSendMessage?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                LogException(ex, nameof(InvokeConfirmSend));
                PresentProgressViewState($"The reply could not be sent: {ex.Message}", true, true);
            }
            finally
            {
                _isDisabled = false;
            }
        }

        private void ExecuteCancelEdit(object obj)
        {
            PresentReadOnlyViewState();
            PatientReplyRequestClose?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Skipping the save step still sends the reply with its files; only the copy to the
        /// patient record is left out.
        /// </summary>
        private void ExecuteCancelSaveAttachments(object obj) => InvokeConfirmSend();

        /// <summary>
        /// Files are saved to the same patient that RefreshPatientState loads, one after another. A
        /// NotSupportedException stops the loop, is logged and is shown to the user, and the reply
        /// is then sent anyway.
        /// </summary>
        private async void ExecuteSaveAttachmentsToPatientRecord(object obj)
        {
            var patient = _patientDetailsSource.SelectedPatientUpdate ?? _buddyState.CurrentPatient;
            try
            {
                foreach (var attachment in Attachments.OfType<FileAttachment>())
                {
                    _buddyState.ClinicalSystem.SaveAttachmentToClinicalSystem(attachment.AttachmentInfo.FullName, patient);
                }
            }
            catch (NotSupportedException ex)
            {
                LogException(ex, nameof(ExecuteSaveAttachmentsToPatientRecord));
                await _userConfirmationProvider.ConfirmAsync(this,
                    $"{_buddyState.ClinicalSystemName} does not take files: the attachments were not added to the patient record. The reply is sent with them.", "OK");
            }

            InvokeConfirmSend();
        }

        private async void ExecuteConfirmChangePatientSmsAsync(object obj)
        {
            try
            {
                // The exclusion is cleared on the server first and only then on the local copy, so
                // a failed call leaves both unchanged and the consent view stays up.
                await _patientRepository.SetExcludeSendingAsync(_patientDetailsSource.SelectedPatientV2.id, false);
                _patientDetailsSource.SelectedPatientV2.excludeSending = false;
                PresentViewState(messageInput: true);
            }
            catch (Exception ex)
            {
                LogException(ex, nameof(ExecuteConfirmChangePatientSmsAsync));
            }
        }

        private void ExecuteAttachFileFromDesktop(object obj)
        {
            // _isDisabled stays set until the selector raises AttachmentChanged,
            // NHSAdviceAttachmentChanged or AttachmentWindowClosed. The current count and the
            // maximum are passed on to the selector.
            _isDisabled = true;
            _attachmentSelector.AttachFileFromDesktop(FileAttachmentCount, MaxFileAttachments);
        }

        private void ExecuteAttachFileFromClinicalSystem(object obj)
        {
            _isDisabled = true;
            _attachmentSelector.AttachFileFromClinicalSystem(PatientName, ClinicalSystemId, FileAttachmentCount, MaxFileAttachments);
        }

        private void ExecuteAttachLinkFromNHS(object obj)
        {
            _isDisabled = true;
            _attachmentSelector.AttachLinkFromNHS();
        }

        private void AttachmentUploadViewModel_AttachmentChanged(object sender, EventArgs e)
        {
            _isDisabled = false;
            // Files are matched by name, so attaching "scan.pdf" twice keeps one entry; the change
            // notifications run in either case.
            if (!Attachments.OfType<FileAttachment>().Any(a => a.AttachmentInfo.Name == _attachmentSelector.AttachmentInfo.Name))
            {
                Attachments.Add(new FileAttachment { AttachmentInfo = _attachmentSelector.AttachmentInfo });
            }

            RaiseAttachmentsChanged();
        }

        private void AttachmentUploadViewModel_NHSAdviceAttachmentChanged(object sender, EventArgs e)
        {
            _isDisabled = false;
            Attachments.Add(new NHSAdviceAttachment { ConditionInfo = _attachmentSelector.ConditionInfo });
            RaiseAttachmentsChanged();
        }

        private void AttachmentSelector_AttachmentWindowClosed(object sender, EventArgs e)
        {
            _isDisabled = false;
            // IsDisabled is notified so that bound controls re-read it now that the picker has
            // closed.
            OnPropertyChanged(nameof(IsDisabled));
        }

        private void ExecuteDeleteAttachment(object obj)
        {
            // obj is the attachment's Id taken from the command parameter; an Id that matches
            // nothing leaves the list unchanged.
            var attachment = Attachments.FirstOrDefault(a => a.Id.Equals(obj));
            if (attachment != null)
            {
                Attachments.Remove(attachment);
                RaiseAttachmentsChanged();
            }
        }

        private void ExecutePreviewAttachment(object obj)
        {
            // Only NHS advice attachments have a preview: their formatted URL is opened through
            // Process.Start with the system's default handler. File attachments do nothing here.
            if (Attachments.FirstOrDefault(a => a.Id.Equals(obj)) is NHSAdviceAttachment advice)
            {
                Process.Start(advice.ConditionInfo.FormattedUrl(_endPoints));
            }
        }

        /// <summary>
        /// One attachment change affects several derived properties. Validation runs too, because
        /// the appendix depends on HasFileAttachments, which changes FullText and its character
        /// count.
        /// </summary>
        private void RaiseAttachmentsChanged()
        {
            OnPropertyChanged(nameof(FileAttachmentCount));
            OnPropertyChanged(nameof(HasAttachments));
            OnPropertyChanged(nameof(IsAttachmentButtonEnabled));
            OnPropertyChanged(nameof(IsNHSAdviceAttachmentButtonEnabled));
            OnPropertyChanged(nameof(IsDisabled));
            ValidateInput();
        }

        public override Window OwningWindow
        {
            get => base.OwningWindow;
            set
            {
                // The selector gets the same owner window, so its dialogs open over this view.
                base.OwningWindow = value;
                _attachmentSelector.OwningWindow = value;
            }
        }
    }
}
