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
        private readonly Func<ImproveWithAIWindow> _improveWithAIWindowFactory;

        private bool _isPatientAllowedToReply;
        private IMessageTemplate _selectedTemplate;
        private TordeNia.DataAccess.talnoVikApi.MessageAppendixTemplates _messageAppendixTemplates;
        private IScheduleDateTimeSelectorViewModel _scheduleDateTimeSelectorViewModel;
        private AddAttachmentToPatientRecordViewModel _addAttachmentToPatientRecordViewModel;
        private MessageSentViewModel _messageSentViewModel;
        private CodedTerm _additionalCode;
        private string _optionalNote;
        private string _workFolder;
        private SelfbookAppointmentType _selfbookAppointmentType;
        private GetGreetingsAndSignaturesResult _greetingsAndSignatures;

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
            this._scheduleDateTimeSelectorViewModel = scheduleDateTimeSelectorViewModelFactory();
            this._scheduleDateTimeSelectorViewModel.BackButtonClicked += ScheduleDateTimeSelectorViewModel_BackButtonClicked;
            this._scheduleDateTimeSelectorViewModel.ScheduleButtonClicked += SheduleDateTimeSelectorViewModel_ScheduleButtonClicked;
            this._addAttachmentToPatientRecordViewModel = addAttachmentToPatientRecordViewModelFactory();
            this._messageSentViewModel = messageSentViewModelFactory();
            this.TemplateSelectionViewModel = templateSelectionViewModelFactory();
            this.TemplateSelectionViewModel.TemplateChanged += TemplateSelectionViewModel_TemplateChanged;
            this.TemplateSelectionViewModel.TemplateReset += TemplateSelectionViewModel_TemplateReset;
            this.TemplateSelectionViewModel.ShowPQPreview += TemplateSelectionViewModel_ShowPQPreview;
            this.TemplateSelectionViewModel.HidePQPreview += TemplateSelectionViewModel_HidePQPreview;
            this._attachmentSelector = attachmenSelectorFactory();
            this._attachmentSelector.CurrentPatientDetailsSource = PatientDetailsSource;
            this._attachmentSelector.AttachmentChanged += AttachmentUploadViewModel_AttachmentChanged;
            this._attachmentSelector.NHSAdviceAttachmentChanged += AttachmentUploadViewModel_NHSAdviceAttachmentChanged;
            this._attachmentSelector.SelfbookAttachmentChanged += AttachmentSelector_SelfbookAttachmentChanged;
            this._attachmentSelector.AttachmentWindowClosed += AttachmenSelector_AttachmentWindowClosed;
            _improveWithAIWindowFactory = improveWithAIWindowFactory;
            AttachFileFromDesktopCommand = new RelayCommand(_ => ExecuteAttachFileFromDesktop(_));
            AttachFileFromClinicalSystemCommand = new RelayCommand(_ => ExecuteAttachFileFromClinicalSystem(_));
            AttachLinkFromNHSCommand = new RelayCommand(_ => ExecuteAttachLinkFromNHS(_));
            AttachSelfbookLinkCommand = new RelayCommand(_ => ExecuteAttachLinkFromSelfbook(_));   
            ImproveWithAICommand = new RelayCommand(async _ =>
            {
                string appealState = "";
                try
                {
                    appealState = _logger.LogElementStartActivity(1070);
                    await ImproveWithAIAsync();
                }
                finally
                {
                    _logger.LogElementEndActivity(1070, appealState);
                }
            },
                CanExecuteImproveWithAI);
            this.SendMessageCommand = new RelayCommand(async _ =>
            {
                string appealState = "";
                try
                {
                    appealState = _logger.LogElementStartActivity(1078);
                    await ExecuteSendMessageAsync();
                }
                finally
                {
                    _logger.LogElementEndActivity(1078, appealState);
                }
            },
                CanExecuteSendMessage);
            this.ScheduleMessageCommand = new RelayCommand(async _ =>
            {
                string appealState = "";
                try
                {
                    appealState = _logger.LogElementStartActivity(1084);
                    await ExecuteScheduleMessageAsync();
                }
                finally
                {
                    _logger.LogElementEndActivity(1084, appealState);
                }
            }, 
                CanExecuteSendMessageLater);
            this.MessageInputViewModel.DeleteAttachmentRequested += MessageInputViewModel_DeleteAttachmentRequested;
            this.MessageInputViewModel.EditAttachmentRequested += MessageInputViewModel_EditAttachmentRequested;
            this.PatientDetailsViewModel.PatientContactChannelChanged += PatientDetailsViewModel_PatientContactChannelChanged;
            this._userConfirmationProvider = userConfirmationProvider;
            this._logger = loggerFactory.GetLoggerFor<SendMessageViewModel>();
            _dispatchProvider = dispatchProvider;
            _timeProvider = timeProvider;
            _inTrayRepository = inTrayRepository;
            _greetingsAndSignaturesRepository = greetingsAndSignaturesRepository;
            _selfbookSlotTypeRepository = selfbookSlotTypeRepository;
            _clinicalSystemBackgroundWriter = clinicalSystemBackgroundWriter;
            _workFolder = directoryLocationProvider.WorkDirectory;
        }

        private void PatientDetailsViewModel_PatientContactChannelChanged(object sender, EventArgs e)
        {           
            OnPropertyChanged(nameof(CanSendMessage));
            if(PatientDetailsViewModel.ContactChannelToUse == PatientContactChannel.Redirect || PatientDetailsViewModel.ContactChannelToUse == PatientContactChannel.ReceiveOnly)
            {
                if (MessageInputViewModel.Attachments.Where(s => s.GetType() == typeof(SelfbookAttachment)).Count() > 0)
                {
                    //Unset selfbook attachment as user cant send use a redirect method
                    var selfbookAttachment = MessageInputViewModel.Attachments.Where(s => s.GetType() == typeof(SelfbookAttachment)).First();
                    MessageInputViewModel.Attachments.Remove(selfbookAttachment);
                    _attachmentSelector.ResetSelfbookAttachment();
                    MessageInputViewModel.RefreshAttachments();
                }
            }

            if (PatientDetailsViewModel.ContactChannelToUse == PatientContactChannel.RedirectWithSelfbook)
            {
                DisabledSelfbookButtonTooltip = "";
            }
            else
            {
                DisabledSelfbookButtonTooltip = "";
            }
            MessageInputViewModel.SetContactChannel(PatientDetailsViewModel.ContactChannelToUse);
        }

        public string DisabledSelfbookButtonTooltip { get; set; }
        
        private void AttachmentSelector_SelfbookAttachmentChanged(object sender, EventArgs e)
        {
            this.IsSelfbookAttachmentDisabled = !IsPatientAllowedToReply;

            var previousAttachmentId = _attachmentSelector.PreviousGuid;

            if (MessageInputViewModel.Attachments.Count(a => a.Id == _attachmentSelector.PreviousGuid) == 0)
            {
                previousAttachmentId = MessageInputViewModel.Attachments.Where(s => s.AttachmentType == AttacmentType.SecureSelfbook).First().Id;                
            }
            var attachment = new SelfbookAttachment();
            attachment.LinkUrl = _attachmentSelector.SelfbookAttachmentUrl;
            attachment.LinkText = _attachmentSelector.SelfbookAttachmentTitle;
            MessageInputViewModel.SetAttachment(attachment, previousAttachmentId);
            _selfbookAppointmentType = _attachmentSelector.SelectedSelfbookAppointmentType;            
            OnPropertyChanged(nameof(CanSendMessage));
            OnPropertyChanged(nameof(DisabledSelfbookButtonTooltip));
            OnPropertyChanged(nameof(CanImproveWithAI));
            OnPropertyChanged(nameof(ShowAITextRewrite));
        }

        public bool ShowAITextRewrite { get; set; }

        public bool IsPatientAllowedToReply
        {
            get { return _isPatientAllowedToReply; }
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
        private bool CanExecuteSendMessage(object arg)
        {
            if(!string.IsNullOrWhiteSpace(MessageInputViewModel.ValidationError) || MessageInputViewModel.AIValidationError || 
                    ((PatientDetailsViewModel.ContactChannelToUse == PatientContactChannel.ReceiveAndReply || PatientDetailsViewModel.ContactChannelToUse == PatientContactChannel.ReceiveAndReplyDirect)
                        && !CanSendMessageSandpoint && MessageInputViewModel.IsAttachmentTypeSet(AttacmentType.SecureSelfbook) == false))
            {
                return false;
            }
            return PatientDetailsViewModel.ContactChannelToUse != PatientContactChannel.RefusedConsentToContact;
        }

        public DateTime? ScheduledDateTime { get; set; }
        
        public async Task ExecuteSendMessageAsync()
        {      
            var sendMessageParameters = this.SetMessageParametersFromViewModel();                                         
            await ProceedSendMessageAsync(sendMessageParameters);
        }

        protected override async Task ProceedSendMessageAsync(ISendMessageParams sendMessageParameters)
        {           
            var sendMessageViewModel = this.CreateSendMessageViewModel(sendMessageParameters);
            //Remove any secure attachment link payload before sending to online consult
            if (PatientDetailsViewModel.ContactChannelToUse == PatientContactChannel.RedirectWithSelfbook)
            {
                var attachment = sendMessageParameters.Attachments.SingleOrDefault(x => x.AttachmentType == AttacmentType.SecureSelfbook);
                if(attachment != null)
                {
                    attachment.LinkUrl = null;
                    attachment.LinkText = null;
                    attachment.Data = null;
                    attachment.MimeType = null;                    
                    if(!sendMessageParameters.Attachments.Any(x =>x.AttachmentType == AttacmentType.NormalFile))
                    {
                        sendMessageParameters.MessageBody += _instructionToAddSecureNoteToAppointment;
                    }
                }                
            }

            if (sendMessageParameters.ClearDown)
            {
                IsBusy = true;
                BusyMessage = "Archiving...";
                if (sendMessageParameters.ArchiveMessage)
                {
                    try
                    {
                        Exception exceptionResult = null;

                        var request = new ArchivedIntrayItemRequest(sendMessageParameters.SerialNumber, sendMessageParameters.ArchiveComment);

                        //Setting timeout at top level so it applies to whole block
                        bool timeoutOccured = await PerformTalnoVikOperationWith3MinTimeout(_inTrayRepository.Archive(request), result => { exceptionResult = result; });

                        exceptionResult = exceptionResult ?? await _userConfirmationProvider.HandleConfirmationResult(_inTrayRepository.UserConfirmationResult, StatusResponseType.Posted);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, 1090);                       
                    }
                }
                IsBusy = false;
                BusyMessage = string.Empty;
            }

            if (ShouldShowMessageSentScreen)
            {
                WindowState = DialogWindowStates.MessageSent;
                _messageSentViewModel = this.CreateMessageSentViewModel(sendMessageViewModel);                
                sendMessageParameters.PatientWillReply = sendMessageViewModel.WillPatientReply;
                _messageSentViewModel.UpdateState(sendMessageParameters);
                _messageSentViewModel.LoadData();
                ShowSendMessageAsTab = false;
                ShowMessageSentAsTab = true;
            }
            else if (sendMessageParameters.PatientDetailsSource != null || sendMessageParameters.ClearDown)
            {
                if (sendMessageParameters.ErrorId != -2)
                {
                    await ShowSendMessage(sendMessageParameters.PatientDetailsSource);
                }
            }
        }

        protected override async Task InitializeMessageInputAsync(SMSSettings smsSettings, EmailSettings emailSettings)
        {
            await base.InitializeMessageInputAsync(smsSettings, emailSettings);
            _addAttachmentToPatientRecordViewModel.InitializeViewModel(PatientDetailsSource, null);            
            _settingsManager.ChangeMessageTo = string.Empty;
            CopySignature(PatientDetailsSource);
        }
        
        public override async Task InitializeAsync()
        {            
            await base.InitializeAsync();

            IsPatientQueryResponse = false; // Reinitialize to clear any settings related to a patient query response
            _greetingsAndSignatures = null;            
            var practiceSettings = _settingsManager.PracticeSettings ?? _settingsManager.GetPracticeSettings(SettingsManagerScope.SettingsOnly);
            var practiceRecord = (await PopulatePracticeRecordAsync(_logger).ConfigureAwait(false)) ?? _settingsManager.PracticeRecord;
            var uid = _settingsManager.BuddyUserDetails.Uid;

            _greetingsAndSignatures = await _greetingsAndSignaturesRepository.GetGreetingsAndSignatures().ConfigureAwait(false);

            if(PatientDetailsSource?.ConnectContactData?.Email == null)
            {
                //This can happen due to a bug where the email is returned as empty even though it is on GP connect. Rare occurance so just wrapping in debug for now..
                System.Diagnostics.Debug.WriteLine($"SendMessage InitializeAsync patient email null for {this.PatientDetailsSource.PatientDb.SerialNumber}");
            }
            var userDetails = _settingsManager.BuddyUserDetails;
            DataAccess.SelfCare.OnlineConsultSettings result = await _messagingRepository.GetOnlineConsultSettingsAsync(practiceRecord.OdsCode, practiceSettings, userDetails.Uid, PatientDetailsSource.ConnectContactData.Email).ConfigureAwait(false);
            await _dispatchProvider.InvokeInUIDispatcherAsync((Action)(() => InitializeMessageInputAsync(result.SMSSettings, result.EmailSettings))).ConfigureAwait(false);
                        
            await _dispatchProvider.InvokeInUIDispatcherAsync(
               () =>
               {
                   var stopTimer = false;

                   ScheduleDateTimeSelectorViewModel.SetRecipient(this.PatientDetailsSource);

                   if (!stopTimer)
                   {
                       this.StartTimer();
                       this.TemplateSelectionViewModel.LoadTemplates();
                   }

                   TemplateSelectionViewModel.MessageRecipientPatientName = GetPatientFullName(PatientDetailsSource.PatientDb);
               }).ConfigureAwait(false);
                        
            _settingsManager.MessagingSettings.QueryResponseFrom = string.Empty;            
        }
    }
}
