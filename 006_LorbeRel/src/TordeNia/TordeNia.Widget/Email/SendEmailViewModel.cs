/*
 * Drives the screen for composing and sending a patient email. The constructor gets its child view
 * models from factories, hooks their events to the handlers here and sets the shared message input
 * to the email channel. The attach commands pass the current file count and the cap to an
 * attachment selector. The selector raises events when a file or patient care summary is chosen,
 * and the handlers add it to the message input's attachments unless one with the same name is
 * already there. After each add or delete, the count and button-enabled properties are raised
 * again so that bound controls refresh.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.DataAccess.Messaging;
using TordeNia.DataAccess.Patient;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.ClinicalSystemBackgroundSave;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.UserConfirmation;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.DataAccess.Messaging;
using TordeNia.Widget.Manager;
using TordeNia.Widget.Maintenance;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.PatientSelection;

namespace TordeNia.Widget.Email
{
    public partial class SendEmailViewModel : SendMessageViewModelBase, ISendEmailViewModel
    {
        private readonly IInTrayRepository _inTrayRepository;
        private readonly IAttachmentSelector _attachmentSelector;
        private readonly IUserConfirmationProvider _userConfirmationProvider;
        private readonly IMessagingRepository _messagingRepository;
        private readonly ISettingsManager _settingsManager;
        private readonly IBuddyLogger _logger;
        private readonly IDispatchProvider _dispatchProvider;
        private readonly IClinicalSystemBackgroundWriter _clinicalSystemBackgroundWriter;
        private MessageSentViewModel _messageSentViewModel;
        private AddAttachmentToPatientRecordViewModel _addAttachmentToPatientRecordViewModel;
        /// <summary>
        /// Read once from the directory location provider when the view model is built.
        /// </summary>
        private string _workFolder;
        private bool _isResend;
        private string _originalMessageId;
        private string _originalMessageDate;
        private string _originalRecipient;

        /// <summary>
        /// Each Func factory is called once here, so this instance holds its own sent-message view
        /// model, attachment selector, patient-record attachment view model and recipient selector.
        /// </summary>
        public SendEmailViewModel(Func<IPatientDetailsSource, IPatientDetailsViewModel> patientDetailsViewModelFactory,
            Func<IPatientDetailsSource, IMessageInputViewModel> messageInputViewModelFactory,
            Func<IPatientDetailsSource> patientDetailsSourceFactory,
            Func<INoPatientViewModel> noPatientViewModelFactory,
            Func<IPatientChangedViewModel> patientChangedViewModelFactory,
            Func<MessageSentViewModel> messageSentViewModelFactory,
            Func<IConnectSmsConsentViewModel> connectSmsConsentViewModelFactory,
            Func<IPatientSelectionViewModel> patientSelectionViewModelFactory,
            Func<IPatientNotInConnectViewModel> patientNotInConnectViewModelFactory,
            Func<AddAttachmentToPatientRecordViewModel> addAttachmentToPatientRecordViewModelFactory,
            Func<IRecipientAddressSelectionViewModel> recipientAddressSelectionViewModelFactory,
            Func<IAttachmentSelector> attachmenSelectorFactory,
            IUserConfirmationProvider userConfirmationProvider,
            IInTrayRepository inTrayRepository,
            IMessagingRepository messagingRepository,
            IBuddyState buddyState,
            ISettingsService settingsService,
            ISettingsProvider settingsProvider,
            ISettingsManager settingManager,
            ITimeProvider timeProvider,
            IPatientRepository patientRepository,
            IBuddyLoggerFactory loggerFactory,
            IDirectoryLocationProvider directoryLocationProvider,
            IClinicalSystemBackgroundWriter clinicalSystemBackgroundWriter,
            IDispatchProvider dispatchProvider)
            : base(patientDetailsViewModelFactory, messageInputViewModelFactory, patientDetailsSourceFactory, noPatientViewModelFactory, patientChangedViewModelFactory, connectSmsConsentViewModelFactory, patientSelectionViewModelFactory, patientNotInConnectViewModelFactory, userConfirmationProvider, buddyState, settingsService, settingsProvider, timeProvider, patientRepository, dispatchProvider)
        {
            _messagingRepository = messagingRepository;
            _dispatchProvider = dispatchProvider;

            _messageSentViewModel = messageSentViewModelFactory();

            _userConfirmationProvider = userConfirmationProvider;
            _settingsManager = settingManager;

            _attachmentSelector = attachmenSelectorFactory();
            // These subscriptions are made before any attach command can run, so every pick made
            // through the selector reaches the handlers below.
            _attachmentSelector.AttachmentChanged += AttachmentUploadViewModel_AttachmentChanged;
            _attachmentSelector.PatientCareSummaryChanged += AttachmentUploadViewModel_PatientCareSummaryChanged;
            _attachmentSelector.AttachmentWindowClosed += AttachmentSelector_AttachmentWindowClosed;

            _addAttachmentToPatientRecordViewModel = addAttachmentToPatientRecordViewModelFactory();
            
            // Delete and edit requests come from the message input's attachment list and are
            // handled here, because the counts and enabled flags exposed by this view model have
            // to be refreshed.
            MessageInputViewModel.DeleteAttachmentRequested += MessageInputViewModel_DeleteAttachmentRequested;
            MessageInputViewModel.EditAttachmentRequested += MessageInputViewModel_EditAttachmentRequested;

            RecipientAddressSelectionViewModel = recipientAddressSelectionViewModelFactory();
            RecipientAddressSelectionViewModel.RecipientChanged += RecipientAddressSelectionViewModel_RecipientChanged;

            // The send is awaited inside the command's delegate, and CanExecuteSendMessage decides
            // when the command may run.
            SendMessageCommand = new RelayCommand(async _ =>
            {
                await ExecuteSendMessageAsync();
            }, CanExecuteSendMessage);
            AttachFileFromDesktopCommand = new RelayCommand(ExecuteAttachFileFromDesktop);
            AttachFileFromClinicalSystemCommand = new RelayCommand(ExecuteAttachFileFromClinicalSystem);
            AttachPatientCareSummaryCommand = new RelayCommand(ExecuteAttachPatientCareSummary);
           
            _inTrayRepository = inTrayRepository;
            _logger = loggerFactory.GetLoggerFor<SendEmailViewModel>();
            // Lets ClinicalSystemPatientChanged react when the clinical system switches patient
            // while a message is being composed.
            ClinicalSystem.PatientChanged += ClinicalSystemPatientChanged;
            // Marks the shared message input as composing an email rather than a message on
            // another contact channel.
            MessageInputViewModel.PatientContactChannel = PatientContactChannel.Email;

            _clinicalSystemBackgroundWriter = clinicalSystemBackgroundWriter;
            _workFolder = directoryLocationProvider.WorkFolder;

            // Saving to the patient record starts on, and the public setter lets the screen turn
            // it off.
            SaveToPatientRecord = true;
        }

        public RelayCommand SendMessageCommand { get; }

        /// <summary>
        /// Gives callers of the interface a cleanup entry point that simply delegates to Dispose.
        /// </summary>
        public void CleanUp()
        {
            Dispose();
        }

        public ICommand AttachFileFromClinicalSystemCommand { get; }

        public ICommand AttachFileFromDesktopCommand { get; }
        public ICommand AttachPatientCareSummaryCommand { get; }

        /// <summary>
        /// The selector call is wrapped in a local function and run through the dispatch provider.
        /// The current count and the cap are passed with it, so with 7 of 10 used there are 3 slots
        /// left.
        /// </summary>
        private void ExecuteAttachFileFromDesktop(object obj)
        {
          void Action()
            {
                _attachmentSelector.AttachFileFromDesktop(FileAttachmentCount, MaxFileAttachments);
            }

          _dispatchProvider.Invoke(Action);
        }

        private void ExecuteAttachFileFromClinicalSystem(object obj)
        {
            // With no selected patient update, the name and clinical system id are both passed as
            // null instead of throwing.
            _attachmentSelector.AttachFileFromClinicalSystem(PatientDetailsSource.SelectedPatientUpdate?.FullName, PatientDetailsSource.SelectedPatientUpdate?.ClinicalSystemId, FileAttachmentCount, MaxFileAttachments);
             
        }

        private void ExecuteAttachPatientCareSummary(object obj)
        {
            // Prefers the V2 patient's id converted to a string and falls back to the update's
            // PatientId. If neither patient is selected, null is passed.
            _attachmentSelector.AttachPatientCareSummary(PatientDetailsSource.SelectedPatientV2?.id.ToString() ?? PatientDetailsSource.SelectedPatientUpdate?.PatientId, FileAttachmentCount, MaxFileAttachments);
           
        }

        /// <summary>
        /// Editing leaves the attachment list unchanged, so only the message input's count
        /// information is queried again.
        /// </summary>
        private void MessageInputViewModel_EditAttachmentRequested(object sender, Guid e)
        {
            MessageInputViewModel.RequeryAttachmentCountInfo();
        }

        /// <summary>
        /// The count and both enabled flags are computed and have no backing field, so after
        /// removing the attachment with this Guid each one is raised by name to refresh the
        /// bindings.
        /// </summary>
        private void MessageInputViewModel_DeleteAttachmentRequested(object sender, Guid e)
        {
            MessageInputViewModel.DeleteAttachment(e);
            OnPropertyChanged(nameof(FileAttachmentCount));
            OnPropertyChanged(nameof(IsAttachmentButtonEnabled));
            OnPropertyChanged(nameof(IsAttachPatientCareSummaryButtonEnabled));
        }

        /// <summary>
        /// Takes the selector's latest AttachmentInfo and checks its name only against existing
        /// file attachments. If report.pdf is already attached, a second report.pdf brings up a
        /// notice and is not added.
        /// </summary>
        private void AttachmentUploadViewModel_AttachmentChanged(object sender, EventArgs e)
        {
            var filename = _attachmentSelector.AttachmentInfo.Name;

            if (MessageInputViewModel.Attachments.OfType<FileAttachment>().Where(f => f.AttachmentInfo.Name == filename).Count() > 0)
            {
                // The confirmation task is discarded, so the handler returns straight away without
                // waiting for the user to respond.
                _ = _userConfirmationProvider.ConfirmAsync(this, "File with this name has already been attached. A file already exists", "File already attached");
                return;
            }
            else
            {
                // Wraps the selector's info in a new FileAttachment. Once it is added, the same
                // three notifications as for a delete are raised.
                var addFile = new FileAttachment();
                addFile.AttachmentInfo = _attachmentSelector.AttachmentInfo;
                MessageInputViewModel.AddAttachment(addFile);
                OnPropertyChanged(nameof(FileAttachmentCount));
                OnPropertyChanged(nameof(IsAttachmentButtonEnabled));
                OnPropertyChanged(nameof(IsAttachPatientCareSummaryButtonEnabled));
            }
        }

        /// <summary>
        /// Follows the same pattern as file attachments, but the name is compared only with care
        /// summaries that are already attached.
        /// </summary>
        private void AttachmentUploadViewModel_PatientCareSummaryChanged(object sender, EventArgs e)
        {
            var filename = _attachmentSelector.PatientCareSummary.Name;

            if (MessageInputViewModel.Attachments.OfType<PatientCareSummaryAttachment>().Where(f => f.AttachmentInfo.Name == filename).Count() > 0)
            {
                _ = _userConfirmationProvider.ConfirmAsync(this, "Patient Care Summary is already attached", "File already attached");
                return;
            }
            else
            {
                var addFile = new PatientCareSummaryAttachment();
                addFile.AttachmentInfo = _attachmentSelector.PatientCareSummary;
                MessageInputViewModel.AddAttachment(addFile);
                OnPropertyChanged(nameof(FileAttachmentCount));
                OnPropertyChanged(nameof(IsAttachmentButtonEnabled));
                OnPropertyChanged(nameof(IsAttachPatientCareSummaryButtonEnabled));
            }
        }

        /// <summary>
        /// Writes a log entry when no attachment in the message has the selector's AttachmentId,
        /// meaning the picker closed without anything being added.
        /// </summary>
        private void AttachmentSelector_AttachmentWindowClosed(object sender, EventArgs e)
        {
            if (MessageInputViewModel.Attachments.Where(s => s.Id == _attachmentSelector.AttachmentId).Count() == 0 &&
                MessageInputViewModel.Attachments.Where(s => s.Id == _attachmentSelector.AttachmentId).Count() == 0)
            {
                _logger.Info($"Attachment {_attachmentSelector.AttachmentId} has been cancelled when returning from the file picker");
            }
        }

        /// <summary>
        /// Plain auto-property; apart from the constructor's default, nothing here reads or writes
        /// it.
        /// </summary>
        public bool SaveToPatientRecord { get; set; } 
       
        /// <summary>
        /// Counts the attachments that implement IFileSystemAttachment. Both button flags compare
        /// this number with the cap of 10.
        /// </summary>
        public int FileAttachmentCount
        {
            get
            {
                return MessageInputViewModel.Attachments.OfType<IFileSystemAttachment>().Count();
            }
        }

        /// <summary>
        /// Upper limit on file attachments. It is passed to every attach call and is also used by
        /// IsAttachmentButtonEnabled.
        /// </summary>
        private const int MaxFileAttachments = 10;

        public bool IsAttachmentButtonEnabled
        {
            get
            {
                // With 9 attachments the button stays enabled; the tenth attachment turns it off.
                return FileAttachmentCount < MaxFileAttachments;
            }
        }
        /// <summary>
        /// Enabled only while the count is below 10 and no care summary is attached, so this button
        /// cannot add a second summary while one is present.
        /// </summary>
        public bool IsAttachPatientCareSummaryButtonEnabled
        {
            get
            {
                // Not enabled if maximum number of attachments has been reached
                if (FileAttachmentCount >= 10)
                {
                    return false;
                }
                else
                {
                    // Enabled if there is no pcs
                    return MessageInputViewModel.Attachments.OfType<PatientCareSummaryAttachment>().Count() == 0;
                }
            }
        }
    }
}
