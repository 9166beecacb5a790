/*
 * Drives the window for composing and sending a message to a patient, on top of a shared base view
 * model. The constructor creates the child view models (template selection, attachment selector,
 * schedule selector, message-sent) from factories and subscribes to their events, so changes in
 * those children flow back here and refresh command and property state. The send, schedule and
 * improve-with-AI commands each wrap their work in a logger activity start and end. Sending takes
 * parameters from the view model, hands them to the base class's background path, and that path
 * calls back into ProceedSendMessageAsync. InitializeAsync runs the base setup first, then loads
 * greetings, practice settings and templates, and finally updates the UI on the dispatcher.
 */
using TordeNia.Common;
using TordeNia.DataAccess;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.DataAccess.Patient;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.ClinicalSystemBackgroundSave;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Extensions;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.DataAccess.Messaging;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.Maintenance;
using TordeNia.Widget.Manager;
using TordeNia.Widget.MyGPService.Repository;
using TordeNia.Widget.PatientSelection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using IAppSettings = TordeNia.Widget.Manager.ISettingsService;
using TordeNia.DataAccess.GreetingsAndSignatures;
using UserConfirmation = TordeNia.Widget.Common.UserConfirmation;
using TordeNia.DataAccess.Selfbook;
using TordeNia.Widget.Common.Logging;

namespace TordeNia.Widget.MessagingWindow
{
    public partial class SendMessageViewModel : SendMessageViewModelBase, ISendMessageViewModel
    {
        /// <summary>
        /// Dependencies are injected once in the constructor and never reassigned, because every
        /// one is readonly.
        /// </summary>
        private readonly IInTrayRepository _inTrayRepository;
        private readonly UserConfirmation.IUserConfirmationProvider _userConfirmationProvider;        
        private readonly ITordeNiaConnectRepository _connectRepository;
        private readonly IMessagingRepository _messagingRepository;
        private readonly ISettingsManager _settingsManager;
        private readonly IAttachmentSelector _attachmentSelector;
        private readonly IEndPoints _endPoints;
        private readonly IBuddyLogger _logger;
        private readonly IDispatchProvider _dispatchProvider;
        private readonly IClinicalSystemBackgroundWriter _clinicalSystemBackgroundWriter;
        private readonly ITimeProvider _timeProvider;
        private readonly IGreetingsAndSignaturesRepository _greetingsAndSignaturesRepository;
        private readonly ISelfbookSlotTypeRepository _selfbookSlotTypeRepository;
        /// <summary>
        /// Stored rather than invoked, so a new AI window can be built each time it is needed.
        /// </summary>
        private readonly Func<ImproveWithAIWindow> _improveWithAIWindowFactory;

        /// <summary>
        /// Backing field for IsPatientAllowedToReply, whose setter also refreshes the attachment
        /// record type and send state.
        /// </summary>
        private bool _isPatientAllowedToReply;
        private IMessageTemplate _selectedTemplate;
        /// <summary>
        /// Message appendices from the practice settings; left null when the practice info or its
        /// global settings are missing.
        /// </summary>
        private TordeNia.DataAccess.talnoVikApi.MessageAppendixTemplates _messageAppendixTemplates;
        /// <summary>
        /// Created once per view model; its Back and Schedule events are wired in the constructor.
        /// </summary>
        private IScheduleDateTimeSelectorViewModel _scheduleDateTimeSelectorViewModel;
        private AddAttachmentToPatientRecordViewModel _addAttachmentToPatientRecordViewModel;
        private MessageSentViewModel _messageSentViewModel;
        private CodedTerm _additionalCode;
        private string _optionalNote;
        private string _workFolder;
        /// <summary>
        /// Keeps the last non-null appointment type the attachment selector reported, so a later
        /// change that reports null does not clear it.
        /// </summary>
        private SelfbookAppointmentType _selfbookAppointmentType;
        /// <summary>
        /// Stays null when loading fails in InitializeAsync, so anything that reads it must handle
        /// a missing result.
        /// </summary>
        private GetGreetingsAndSignaturesResult _greetingsAndSignatures;

        /// <summary>
        /// Windows line break: a carriage return followed by a line feed.
        /// </summary>
        private const string _newLine = "\r\n";

        private bool _isResend;
        private string _originalMessageId;
        private string _originalMessageDate;

        public ICommand AttachFileFromDesktopCommand { get; }
        public ICommand AttachFileFromClinicalSystemCommand { get; }
        public ICommand AttachLinkFromNHSCommand { get; }
        public ICommand AttachSelfbookLinkCommand { get; }
        public ICommand ImproveWithAICommand { get; }

        public SendMessageViewModel(Func<IPatientDetailsSource, IPatientDetailsViewModel> patientDetailsViewModelFactory,
            Func<IPatientDetailsSource, IMessageInputViewModel> messageInputViewModelFactory,
            Func<ITemplateSelectionViewModel> templateSelectionViewModelFactory,
            Func<IAttachmentSelector> attachmenSelectorFactory,
            Func<IPatientDetailsSource> patientDetailsSourceFactory,
            Func<INoPatientViewModel> noPatientViewModelFactory,
            Func<IPatientChangedViewModel> patientChangedViewModelFactory,
            Func<IScheduleDateTimeSelectorViewModel> scheduleDateTimeSelectorViewModelFactory,
            Func<AddAttachmentToPatientRecordViewModel> addAttachmentToPatientRecordViewModelFactory,
            Func<MessageSentViewModel> messageSentViewModelFactory,
            Func<IConnectSmsConsentViewModel> connectSmsConsentViewModelFactory,
            Func<IPatientSelectionViewModel> patientSelectionViewModelFactory,
            Func<IPatientNotInConnectViewModel> patientNotInConnectViewModelFactory,
            Func<ImproveWithAIWindow> improveWithAIWindowFactory,
            IInTrayRepository inTrayRepository, 
            UserConfirmation.IUserConfirmationProvider userConfirmationProvider,            
            IBuddyState buddyState,
            IAppSettings settingsService,
            ISettingsProvider settingsProvider,
            ISettingsManager settingManager,
            ITordeNiaConnectRepository connectRepository,
            IMessagingRepository messagingRepository,
            ITimeProvider timeProvider,
            IPatientRepository patientRepository,
            IEndPoints endPoints,
            IBuddyLoggerFactory loggerFactory,
            IDirectoryLocationProvider directoryLocationProvider,
            IDispatchProvider dispatchProvider,
            IClinicalSystemBackgroundWriter clinicalSystemBackgroundWriter,
            IGreetingsAndSignaturesRepository greetingsAndSignaturesRepository,
            ISelfbookSlotTypeRepository selfbookSlotTypeRepository)
            : base(patientDetailsViewModelFactory,
                  messageInputViewModelFactory,
                  patientDetailsSourceFactory,
                  noPatientViewModelFactory,
                  patientChangedViewModelFactory,
                  connectSmsConsentViewModelFactory,
                  patientSelectionViewModelFactory,
                  patientNotInConnectViewModelFactory,
                  userConfirmationProvider,
                  buddyState, settingsService,
                  settingsProvider,
                  timeProvider,
                  patientRepository,
                  dispatchProvider)
        {
            this._connectRepository = connectRepository;
            this._messagingRepository = messagingRepository;
            _settingsManager = settingManager;
            _endPoints = endPoints;
            // The schedule selector is built here and its back and schedule events are hooked up
            // before any command can run.
            this._scheduleDateTimeSelectorViewModel = scheduleDateTimeSelectorViewModelFactory();
            this._scheduleDateTimeSelectorViewModel.BackButtonClicked += ScheduleDateTimeSelectorViewModel_BackButtonClicked;
            this._scheduleDateTimeSelectorViewModel.ScheduleButtonClicked += SheduleDateTimeSelectorViewModel_ScheduleButtonClicked;
            this._addAttachmentToPatientRecordViewModel = addAttachmentToPatientRecordViewModelFactory();
            this._messageSentViewModel = messageSentViewModelFactory();
            // Template changes, resets and preview show and hide events are routed back into this
            // view model.
            this.TemplateSelectionViewModel = templateSelectionViewModelFactory();
            this.TemplateSelectionViewModel.TemplateChanged += TemplateSelectionViewModel_TemplateChanged;
            this.TemplateSelectionViewModel.TemplateReset += TemplateSelectionViewModel_TemplateReset;
            this.TemplateSelectionViewModel.ShowPQPreview += TemplateSelectionViewModel_ShowPQPreview;
            this.TemplateSelectionViewModel.HidePQPreview += TemplateSelectionViewModel_HidePQPreview;
            this._attachmentSelector = attachmenSelectorFactory();
            // Each view model gives its own attachment selector a fresh identifier, so two open
            // send windows never share one.
            this._attachmentSelector.InstanceId = Guid.NewGuid();
            this._attachmentSelector.AttachmentChanged += AttachmentUploadViewModel_AttachmentChanged;
            this._attachmentSelector.NHSAdviceAttachmentChanged += AttachmentUploadViewModel_NHSAdviceAttachmentChanged;
            this._attachmentSelector.SelfbookAttachmentChanged += AttachmentSelector_SelfbookAttachmentChanged;
            this._attachmentSelector.AttachmentWindowClosed += AttachmenSelector_AttachmentWindowClosed;
            _improveWithAIWindowFactory = improveWithAIWindowFactory;
            // The attach commands have no CanExecute predicate, so they are always enabled.
            AttachFileFromDesktopCommand = new RelayCommand(_ => ExecuteAttachFileFromDesktop(_));
            AttachFileFromClinicalSystemCommand = new RelayCommand(_ => ExecuteAttachFileFromClinicalSystem(_));
            AttachLinkFromNHSCommand = new RelayCommand(_ => ExecuteAttachLinkFromNHS(_));
            AttachSelfbookLinkCommand = new RelayCommand(_ => ExecuteAttachLinkFromSelfbook(_));   
            // The command lambdas read _logger only when they run, which is after the constructor
            // has assigned it further down.
            ImproveWithAICommand = new RelayCommand(async _ =>
            {
                // Starts empty so the finally block still has a value to pass if starting the
                // activity throws.
                string activityState = "";
                try
                {
                    activityState = _logger.LogElementStartActivity(1070);
                    await ImproveWithAI();
                }
                finally
                {
                    // Runs whether ImproveWithAI completes or throws, so every started activity is
                    // also ended.
                    _logger.LogElementEndActivity(1070, activityState);
                }
            },
                CanExecuteImproveWithAI);
            // CanExecuteSendMessage gates this command; handlers such as the contact channel
            // change call RaiseCanExecuteChanged to re-check it.
            this.SendMessageCommand = new RelayCommand(async _ =>
            {
                string activityState = "";
                try
                {
                    activityState = _logger.LogElementStartActivity(1078);
                    await ExecuteSendMessageAsync();
                }
                finally
                {
                    _logger.LogElementEndActivity(1078, activityState);
                }
            },
                CanExecuteSendMessage);
            // Follows the same log-activity pattern as Send, but CanExecuteSendMessageLater
            // decides whether it is enabled.
            this.ScheduleMessageCommand = new RelayCommand(async _ =>
            {
                string activityState = "";
                try
                {
                    activityState = _logger.LogElementStartActivity(1084);
                    await ExecuteScheduleMessageAsync();
                }
                finally
                {
                    _logger.LogElementEndActivity(1084, activityState);
                }
            }, 
                CanExecuteSendMessageLater);
            // Delete and edit requests from the message input, and changes to its properties, are
            // all handled here.
            this.MessageInputViewModel.DeleteAttachmentRequested += MessageInputViewModel_DeleteAttachmentRequested;
            this.MessageInputViewModel.EditAttachmentRequested += MessageInputViewModel_EditAttachmentRequested;
            // When the patient's contact channel changes, the send state is refreshed.
            this.PatientDetailsViewModel.PatientContactChannelChanged += PatientDetailsViewModel_PatientContactChannelChanged;
            this.MessageInputViewModel.PropertyChanged += MessageInputViewModel_PropertyChanged;
            this._userConfirmationProvider = userConfirmationProvider;
            this._logger = loggerFactory.GetLoggerFor<SendMessageViewModel>();
            _dispatchProvider = dispatchProvider;
            _timeProvider = timeProvider;
            _inTrayRepository = inTrayRepository;
            _greetingsAndSignaturesRepository = greetingsAndSignaturesRepository;
            _selfbookSlotTypeRepository = selfbookSlotTypeRepository;
            _clinicalSystemBackgroundWriter = clinicalSystemBackgroundWriter;
            // The work folder is read once at construction and not refreshed later.
            _workFolder = directoryLocationProvider.WorkFolder;
        }

        /// <summary>
        /// The channel is copied into the message input so both view models agree. The command is
        /// re-evaluated because its CanExecute reads the patient contact details.
        /// </summary>
        private void PatientDetailsViewModel_PatientContactChannelChanged(object sender, EventArgs e)
        {           
            OnPropertyChanged(nameof(CanSendMessage));
            MessageInputViewModel.PatientContactChannel = PatientDetailsViewModel.PatientContactChannel;
            SendMessageCommand.RaiseCanExecuteChanged();
        }

        public string DisabledSelfbookButtonTooltip { get; set; }
        
        /// <summary>
        /// Replaces any existing Selfbook attachment with a new one built from the selector's
        /// current slot and clinicians, so the message holds at most one Selfbook attachment
        /// afterwards.
        /// </summary>
        private void AttachmentSelector_SelfbookAttachmentChanged(object sender, EventArgs e)
        {
            // When the patient may not reply, the Selfbook button is disabled after a link has
            // been attached.
            this.IsSelfbookAttachmentDisabled = !IsPatientAllowedToReply;

            // ToList takes a copy first, so deleting attachments does not change the collection
            // while the loop walks it.
            foreach (var previousAttachment in MessageInputViewModel.Attachments.OfType<SelfbookAttachment>().ToList())
            {
                MessageInputViewModel.DeleteAttachment(previousAttachment.Id);
            }
            var attachment = new SelfbookAttachment();
            attachment.SelfbookSlotType = _attachmentSelector.SelfbookSlot;
            attachment.RequestedClinicians = _attachmentSelector.SelfbookRequestedClinicians;
            MessageInputViewModel.AddAttachment(attachment);
            // Turns off the spinner that was shown while a link was being selected.
            ShowSelfbookSelectLinkButtonSpinner = false;
            _selfbookAppointmentType = _attachmentSelector.SelfbookAppointmentType ?? _selfbookAppointmentType;            
            // Several bound properties depend on the attachment list, so each is notified after
            // the change.
            OnPropertyChanged(nameof(CanSendMessage));
            OnPropertyChanged(nameof(DisabledSelfbookButtonTooltip));
            OnPropertyChanged(nameof(CanImproveWithAI));
            OnPropertyChanged(nameof(ShowAITextRewrite));
        }

        public bool ShowAITextRewrite { get; set; }

        public bool IsPatientAllowedToReply
        {
            get { return _isPatientAllowedToReply; }
            // The attachment record type is updated and CanSendMessage is notified on every set,
            // even when the value has not changed, because the result of SetProperty is ignored.
            set
            {
                SetProperty(ref _isPatientAllowedToReply, value);
                UpdateAttachmentRecordType();
                OnPropertyChanged(nameof(CanSendMessage));
            }
        }

        public ITemplateSelectionViewModel TemplateSelectionViewModel { get; }

        public IViewModel ComposeMessageViewModel => this;

        public RelayCommand SendMessageCommand { get; }
        public RelayCommand ScheduleMessageCommand { get; }
        /// <summary>
        /// Returns false on any input error, blank message text, blank contact details, or while a
        /// send is already running. Otherwise it returns false only when consent was declined. For
        /// example, text "Hi", a phone number and no consent decision give true.
        /// </summary>
        private bool CanExecuteSendMessage(object arg)
        {
            if(MessageInputViewModel.HasInputError || string.IsNullOrWhiteSpace(MessageInputViewModel.MessageText) ||
                    string.IsNullOrWhiteSpace(PatientDetailsViewModel.PatientContactDetails) || IsExecutingSend)
            {
                return false;
            }
            return PatientDetailsViewModel.Consent != ClinicalSystemConsent.ConsentDeclined;
        }

        /// <summary>
        /// Cleared in the finally block of ProceedSendMessageAsync after every attempt, whether it
        /// succeeded or failed.
        /// </summary>
        public DateTime? ScheduledDateTime { get; set; }
        
        /// <summary>
        /// Parameters are taken from the current view model state before the background work
        /// starts, so later edits do not change what is sent.
        /// </summary>
        public async Task ExecuteSendMessageAsync()
        {      
            var sendMessageParameters = this.SetMessageParametersFromViewModel();                                         
            await ExecuteSendMessageAsyncOnBackground(sendMessageParameters);
        }

        /// <summary>
        /// Override called from the base background send path; it shows progress, sends, then
        /// switches to the message-sent view or reports the error.
        /// </summary>
        protected override async Task ProceedSendMessageAsync(ISendMessageParams sendMessageParameters)
        {           
            // Marks the send as running first, so CanExecuteSendMessage returns false and a second
            // click cannot start a duplicate send.
            SetIsExecutingSend(true);
            WaitWindow waitWindow = null;
            // The wait window is created on the dispatcher and only when an owning window exists;
            // otherwise waitWindow stays null.
            _dispatchProvider.Invoke(() =>
            {
                if (OwningWindow != null)
                {
                    waitWindow = new WaitWindow("Sending message...") { Owner = OwningWindow };
                    waitWindow.Show();
                }
            });
            try
            {
                // Any exception from creating or sending the message skips the message-sent switch
                // and goes to the catch block.
                var sendMessageViewModel = await this.CreateSendMessageViewModel(sendMessageParameters);
                _logger.Info($"Message {sendMessageViewModel} sent");

                // Content and title are swapped on the dispatcher because they are bound to the
                // UI.
                _dispatchProvider.Invoke(() =>
                {
                    _messageSentViewModel = this.CreateMessageSentViewModel((SendMessageParameters)sendMessageParameters);
                    WindowTitle = "Message sent";
                    ContentViewModel = _messageSentViewModel;
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "The message could not be sent");
                // Puts the compose view back, so the user keeps the message and can try again.
                _dispatchProvider.Invoke(() =>
                {
                    WindowTitle = "Send message";
                    ContentViewModel = this;
                });
                ShowSendError(ex);
            }
            finally
            {
                // The null-conditional handles the case where no owning window existed and no wait
                // window was shown.
                _dispatchProvider.Invoke(() => waitWindow?.Close());
                // Resetting the schedule means a later plain send from this window is not
                // scheduled by accident.
                ScheduledDateTime = null;
                SetIsExecutingSend(false);
                SetDisabled(false);
            }
        }

        /// <summary>
        /// Purely synchronous work; it returns a completed task to satisfy the async base contract.
        /// </summary>
        protected override Task InitializeMessageInputAsync(SMSSettings smsSettings, EmailSettings emailSettings)
        {
            MessageInputViewModel.Initialize(smsSettings, emailSettings);
            // The message input takes the patient's current channel so its text rules match before
            // the text is reset.
            MessageInputViewModel.PatientContactChannel = PatientDetailsViewModel.PatientContactChannel;
            ResetMessageText();
            return Task.CompletedTask;
        }
        
        public override async Task InitializeAsync()
        {            
            // Base setup runs first, so patient and message input state exist before the work
            // below uses them.
            await base.InitializeAsync();

            // Cleared before loading, so a failed reload leaves null rather than data from an
            // earlier call.
            _greetingsAndSignatures = null;            
            try
            {
                _greetingsAndSignatures = await _greetingsAndSignaturesRepository.GetGreetingsAndSignatures();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "The greetings and signatures could not be loaded");
            }

            // The repository call is synchronous, so it runs on the thread pool to keep the
            // caller's thread free.
            var practiceInfo = await Task.Run(() => _connectRepository.GetPracticeInfo(BuddyState.LoggedInToken));
            _messageAppendixTemplates = practiceInfo?.GlobalSystemSettings?.Appendices;
            // Null practice info or a missing flag leaves AI text rewrite turned off.
            ShowAITextRewrite = practiceInfo?.EnableAITextRewrite ?? false;
            // PracticeName is set only when the input is the concrete MessageInputViewModel; other
            // implementations are left unchanged.
            if (MessageInputViewModel is MessageInputViewModel messageInput)
            {
                messageInput.PracticeName = practiceInfo?.PracticeName;
            }

            await TemplateSelectionViewModel.InitializeAsync();

            // The UI-bound title, attachment record type and CanImproveWithAI notification are
            // applied on the dispatcher once all the data has loaded.
            _dispatchProvider.Invoke(() =>
            {
                WindowTitle = "Send message";
                UpdateAttachmentRecordType();
                OnPropertyChanged(nameof(CanImproveWithAI));
            });
        }
    }
}
