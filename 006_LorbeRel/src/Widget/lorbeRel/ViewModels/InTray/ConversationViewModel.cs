using TordeNia.DataAccess;
using TordeNia.DataAccess.InTray;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Extensions;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.Exceptions;
using TordeNia.Widget.Common.Extensions;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.UserConfirmation;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.InTray;
using TordeNia.Widget.InTray.Triage;
using TordeNia.Widget.MessageDialogs;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.MyGPService.Repository;
using TordeNia.Widget.Video;
using TordeNia.Widget.Views.ImageViewer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Tpp.Common.ReportsClient.Data;

namespace TordeNia.Widget.ViewModels.InTray
{
    public partial class ConversationViewModel : ViewModelBase, IConversationViewModel
    {
        private const string ErrorText = "Sorry something went wrong saving to the record. Please contact support";

        private readonly Regex _lineBreakPattern;
        protected readonly ITimeProvider _timeProvider;
        private readonly Func<IJoinCallViewModel> _joinCallViewModelFactory;
        private readonly Func<ISendMessageViewModel> _sendMessageViewModelFactory;
        private readonly IInTrayOrchestrator _orchestrator;
        private readonly IMessageViewModelToSourceMapperFactory _sourceMapperFactory;
        private readonly IImageViewerFactory _imageViewerFactory;
        private readonly ITordeNiaConnectRepository _tordeNiaConnectRepository;
        private readonly IBuddyState _buddyState;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDispatchProvider _dispatchProvider;
        private readonly IBuddyLogger _logger;
        private readonly IUserConfirmationProvider _userConfirmationProvider;
        private string _title;
        private bool _isSparse;
        private string _firstName;
        private string _lastName;
        private string _patientNameAgeGender;
        private string _assignedTo;
        private DateTime _messageDateTime;
        private string _dateOfBirth;
        private ConversationStatus _status;
        private bool _isVideoCall;
        private string _pqName;
        private bool _isPq;
        private string _deliveryStatus;
        private DateTime? _deliveryTime;
        private string _nhsNumber;
        private string _patientGender;
        private ClinicalRecordStatusDetails _clinicalRecordStatusDetails;
        private bool _hasStatusChanges;
        private string _lastStatusChangedByName;
        private DateTime _lastStatusChangeTime;
        private bool _shouldIncludeAttachments;
        private IJoinCallViewModel _joinCallViewModel;
        private Task _backgroundTask;
        private string _swapPatientTooltip;
        private bool _isSwitchingPatient;
        private bool _isSelected;
        private bool _isRead;
        private bool _isAssigning;
        private bool _isEditing;

        public ConversationViewModel(
            ITimeProvider timeProvider,
            Func<IJoinCallViewModel> joinCallViewModelFactory,
            Func<ISendMessageViewModel> sendMessageViewModelFactory,
            IAssignViewModel assignViewModel,
            IInTrayOrchestrator orchestrator,
            IMessageViewModelToSourceMapperFactory sourceMapperFactory,
            IImageViewerFactory imageViewerFactory,
            ITordeNiaConnectRepository tordeNiaConnectRepository,
            IBuddyState buddyState,
            IEventAggregator eventAggregator,
            IDispatchProvider dispatchProvider,
            IUserConfirmationProvider userConfirmationProvider,
            IBuddyLoggerFactory loggerFactory)
        {
            _lineBreakPattern = new Regex(@"(<br[\s\/]*>)|(<\/p><p>)", RegexOptions.IgnoreCase);
            _timeProvider = timeProvider;
            _joinCallViewModelFactory = joinCallViewModelFactory;
            _sendMessageViewModelFactory = sendMessageViewModelFactory;
            AssignViewModel = assignViewModel;
            _orchestrator = orchestrator;
            _sourceMapperFactory = sourceMapperFactory;
            _buddyState = buddyState;
            _imageViewerFactory = imageViewerFactory;
            _tordeNiaConnectRepository = tordeNiaConnectRepository;
            _eventAggregator = eventAggregator;
            _dispatchProvider = dispatchProvider;
            _userConfirmationProvider = userConfirmationProvider;
            _logger = loggerFactory.GetLoggerFor<ConversationViewModel>();
            Messages = new ObservableCollection<IMessageViewModel>();
            Messages.CollectionChanged += OnMessagesCollectionChanged;
            CloseConversationCommand = new RelayCommand(async _ => await ExecuteCloseConversationAsync());
            ReOpenConversationCommand = new RelayCommand(async _ => await ExecuteReOpenConversationAsync());
            AddMessageToPatientRecordCommand = new RelayCommand(async _ => await ExecuteAddToMessagePatientRecordAsync(), CanExecuteAddToMessagePatientRecordCommand);
            CancelScheduledMessageCommand = new CommandHandler(async () => await ExecuteCancelScheduledMessageAsync(), CanExecuteCancelScheduledMessage);
            ReplyToPatientCommand = new CommandHandler(async () => await ExecuteReplyToPatientMessageAsync(), CanExecuteReplyToPatientMessage);
            ShowAssignCommand = new RelayCommand(async _ => await ExecuteShowAssignCommand());
            SwapPatientCommand = new RelayCommand(async _ => await ExecuteSwapPatientAsync(), CanSwapPatient);

            if (_buddyState.ActivePatient != null)
            {
                _buddyState.ActivePatient.PatientChanged += ClinicalSystem_PatientChanged;
            }
        }

        public bool IsIncludeAttachmentsVisible
        {
            get
            {
                if (ClinicalRecordStatusDetails?.PortType == PortTypes.PortTypeJournal && GetHasPatientAttachments())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public IJoinCallViewModel JoinCallViewModel
        {
            get => _joinCallViewModel;
            private set
            {
                SetProperty(ref _joinCallViewModel, value);
                OnPropertyChanged(nameof(CanAddMessageToPatientRecord));
            }
        }

        public ICommand CloseConversationCommand { get; }

        public ICommand ReOpenConversationCommand { get; }

        public ICommand AddMessageToPatientRecordCommand { get; }

        public ICommand CancelScheduledMessageCommand { get; }

        public ICommand ReplyToPatientCommand { get; }

        public ICommand ShowAssignCommand { get; }

        public RelayCommand SwapPatientCommand { get; }

        private void OnMessagesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(CanAddMessageToPatientRecord));
        }

        private bool GetHasPatientAttachments()
        {
            var lastPatientMessage = Messages
                .OrderBy(m => m.DateTime)
                .LastOrDefault(m => m.MessageSource == MessageSource.External);

            if (lastPatientMessage is null)
                return false;

            return lastPatientMessage.Attachments.Any();
        }

        public string PatientClinicalSystemId { get; private set; }
        public ObservableCollection<IMessageViewModel> Messages { get; }
        public string ConversationId { get; set; }
        public string PatientId { get; set; }
        public string NhsNumber
        {
            get => _nhsNumber;
            set
            {
                if (_nhsNumber == value) return;

                _nhsNumber = value;
                OnPropertyChanged();
            }
        }
        public string PatientGender
        {
            get => _patientGender;
            set
            {
                if (_patientGender == value) return;

                _patientGender = value;
                OnPropertyChanged();
            }
        }
        public string Title
        {
            get => _title;
            set
            {
                if (_title == value) return;

                _title = value;
                OnPropertyChanged();
            }
        }
        public string DateOfBirth
        {
            get => _dateOfBirth;
            private set => SetProperty(ref _dateOfBirth, value);
        }
        public string PatientNameAgeGender
        {
            get => _patientNameAgeGender;
            private set => SetProperty(ref _patientNameAgeGender, value);
        }
        public string AssignedTo
        {
            get => _assignedTo;
            private set => SetProperty(ref _assignedTo, value);
        }
        public bool IsSparse
        {
            get => _isSparse;
            set
            {
                _isSparse = value;
                OnPropertyChanged();
            }
        }
        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                OnPropertyChanged();
            }
        }
        public string LastName
        {
            get => _lastName;
            set
            {
                _lastName = value;
                OnPropertyChanged();
            }
        }

        public DateTime MessageDateTime
        {
            get => _messageDateTime.ToLocalTime();
            set
            {
                if (_messageDateTime == value) return;

                _messageDateTime = value;
                OnPropertyChanged();
            }
        }

        public string MessagePreview { get; private set; }

        public ConversationStatusFilter ConversationStatusFilter { get; set; }

        public ConversationStatus Status
        {
            get => _status;
            set
            {
                if (_status == value)
                {
                    return;
                }

                _status = value;
                OnPropertyChanged();
            }
        }
        public string DeliveryStatus
        {
            get => _deliveryStatus;
            set => SetProperty(ref _deliveryStatus, value);
        }
        public DateTime? DeliveryTime
        {
            get => _deliveryTime;
            set => SetProperty(ref _deliveryTime, value);
        }
        public bool IsVideoCall
        {
            get => _isVideoCall;
            set => SetProperty(ref _isVideoCall, value);
        }
        public string PqName
        {
            get => _pqName;
            set => SetProperty(ref _pqName, value);
        }
        public bool IsPq
        {
            get => _isPq;
            set => SetProperty(ref _isPq, value);
        }
        public string LastReadDateTime { get; set; }
        public ClinicalRecordStatusDetails ClinicalRecordStatusDetails
        {
            get => _clinicalRecordStatusDetails;
            protected set
            {
                SetProperty(ref _clinicalRecordStatusDetails, value);
                OnPropertyChanged(nameof(CanAddMessageToPatientRecord));
                OnPropertyChanged(nameof(Messages));
            }
        }
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
        public bool HasStatusChanges
        {
            get => _hasStatusChanges;
            set
            {
                if (_hasStatusChanges == value)
                {
                    return;
                }

                _hasStatusChanges = value;
                OnPropertyChanged();
            }
        }
        public string LastStatusChangedByName
        {
            get => _lastStatusChangedByName;
            set
            {
                if (_lastStatusChangedByName == value)
                {
                    return;
                }

                _lastStatusChangedByName = value;
                OnPropertyChanged();
            }
        }
        public DateTime LastStatusChangeTime
        {
            get => _lastStatusChangeTime.ToLocalTime();
            set
            {
                if (_lastStatusChangeTime == value)
                {
                    return;
                }

                _lastStatusChangeTime = value;
                OnPropertyChanged();
            }
        }
        public bool IsRead
        {
            get => _isRead;
            set => SetProperty(ref _isRead, value);
        }
        public bool IsAssigning
        {
            get => _isAssigning;
            private set
            {
                SetProperty(ref _isAssigning, value);
                OnPropertyChanged(nameof(IsAssigning));
            }
        }
        public bool IsEditing
        {
            get => _isEditing;
            private set
            {
                SetProperty(ref _isEditing, value);
                OnPropertyChanged(nameof(IsEditing));
            }
        }
        public IAssignViewModel AssignViewModel { get; set; }
        public ConversationFilter ConversationFilter { get; set; }

        private async Task ExecuteCloseConversationAsync()
        {
            await UpdateConversationStatusAsync(ConversationStatus.Closed);
        }

        private async Task ExecuteReOpenConversationAsync()
        {
            await UpdateConversationStatusAsync(ConversationStatus.Active);
        }

        private async Task UpdateConversationStatusAsync(ConversationStatus status)
        {
            IsEditing = true;
            try
            {
                await _orchestrator.UpdateStatusAsync(ConversationId, status);
            }
            catch (Exception ex)
            {
                _logger.Exception(ex, MyGpLoggingConstants.ConversationLogCategory, MyGpLoggingConstants.ConversationEntity);
                ShowError((int)ErrorConstants.ErrorReference.ChangeConversationStatus, ex);
            }
            finally
            {
                IsEditing = false;
                _eventAggregator.Publish(new ConversationStatusChangedEvent(this));
            }
        }

        public bool ShowAssignedTo => ConversationFilter == ConversationFilter.Inbox
                               || ConversationFilter == ConversationFilter.Deferred
                               || (ConversationFilter == ConversationFilter.Completed && ConversationStatusFilter == ConversationStatusFilter.All);

        public void UpdateDetail(IConversation conversation)
        {
            var convo = (Conversation)conversation;
            SetDetail(convo);
        }

        private string GetAssignedDetails(Assigned assigned)
        {
            if (assigned.Teams != null && assigned.Teams.Count > 0)
            {
                return string.Join("; ", assigned.Teams.Select(t => t.Name));
            }

            if (assigned.Users != null && assigned.Users.Count > 0)
            {
                return string.Join("; ", assigned.Users.Select(u => u.DisplayName));
            }

            return "Completed";
        }

        public virtual void SetMessageFilingStatus(ConversationMessage message)
        {
            var currentStatus = message.GetStatus();
            switch (currentStatus)
            {
                case MessageFilingStatus.None:
                    SetPqFilingStatus(MessageFilingStatus.None);
                    break;
                case MessageFilingStatus.InPqArea:
                    PqName = MessageFilingStatusText.InPqArea(message.PatientRecordUpdateLog.Colleague.UserToString(), message.PatientRecordUpdateLog.ActionDateTime);
                    break;
                case MessageFilingStatus.SentToPatientRecord:
                    PqName = MessageFilingStatusText.SentToPatientRecord(message.PatientRecordUpdateLog?.Colleague.UserToString(), message.PatientRecordUpdateLog?.ActionDateTime ?? DateTime.MinValue);
                    break;
            }
        }

        public void SetPqFilingStatus(MessageFilingStatus status)
        {
            if (status == MessageFilingStatus.None)
            {
                PqName = MessageFilingStatus.None.ToHumanizedFilingStatus();
                return;
            }
            else if (status == MessageFilingStatus.InPqArea || status == MessageFilingStatus.SentToPatientRecord)
            {
                PqName = MessageFilingStatus.InPqArea.ToHumanizedFilingStatus();
                return;
            }
        }

        public void SetMessagePreview(string fullText)
        {
            MessagePreview = (fullText is null)
                ? ErrorConstants.NoMessageText
                : _lineBreakPattern.Replace(fullText, string.Empty);
        }

        public void RefreshClinicalSystemState()
        {
            OnPropertyChanged(nameof(CanAddMessageToPatientRecord));
        }

        private void SetConversationStatusMessage(Conversation conversation)
        {
            var lastStatusChange = conversation
                .StatusChanges
                .Skip(1)
                .OrderBy(l => l.ActionDateTime)
                .LastOrDefault();
            if (lastStatusChange != null)
            {
                LastStatusChangeTime = lastStatusChange.ActionDateTime;
                LastStatusChangedByName = lastStatusChange.Colleague.UserToString();
                HasStatusChanges = true;
            }
            else
            {
                LastStatusChangeTime = DateTime.MinValue;
                LastStatusChangedByName = string.Empty;
                HasStatusChanges = false;
            }
        }

        private void SetFilingStatus(Conversation conversation)
        {
            if (conversation.PatientRecordStatus != null)
            {
                SetPqFilingStatus(conversation.PatientRecordStatus.Status.ToMessageFilingStatus());
                return;
            }

            var lastMessage = conversation.Messages
                .Where(m => m.MessageSource == MessageSource.External)
                .OrderBy(m => m.DateTime)
                .Cast<ConversationMessage?>()
                .LastOrDefault();
            if (!lastMessage.HasValue)
            {
                return;
            }

            SetMessageFilingStatus(lastMessage.Value);
        }

        private IEnumerable<IMessageVieModelToSourceMapper> GetMessageMapper()
        {
            return Messages.Select(m => _sourceMapperFactory.Create(m));
        }

        private async Task AddMessageToPatientRecordAsync(PatientRecordMessageUpdateRequest request)
        {
            try
            {
                await OrchestrateAddToPatientRecordAsync(request);
            }
            catch (Exception ex)
            {
                ShowBuddyErrorMessage(ex);
            }
            finally
            {
                IsEditing = false;
            }
        }

        private void ShowError(int errorNo, Exception ex)
        {
            var title = "An error occurred";
            var errorMessage = ErrorConstants.ReportThisErrorMessage(errorNo);
            var errorText = errorMessage.Message;
            var exceptionText = ex?.Message ?? string.Empty;
            WidgetMessageDialogs.Error(title, errorText, exceptionText, LogFile.ErrorLog, errorNo.ToString(), Id);
        }

        private void ShowBuddyErrorMessage(Exception ex)
        {
            var title = "Save patient record error";
            var errorText = $"Sorry, something went wrong and patient record is not updated.";
            var exceptionText = ex.Message;
            var errorNo = (int)ErrorConstants.ErrorReference.UpdateConversationMessage;
            WidgetMessageDialogs.Error(title, errorText, exceptionText, LogFile.ErrorLog, errorNo.ToString(), Id);
        }

        private async Task OrchestrateAddToPatientRecordAsync(PatientRecordMessageUpdateRequest request)
        {
            try
            {
                PqName = MessageFilingStatusText.InPqArea(_buddyState.CurrentUser.FullName, _timeProvider.Now);

                if (IsPq)
                {
                    await _orchestrator.AddMessageToPqAreaAsync(request.AllMessageSources.First().MessageId);
                    SetPqFilingStatus(MessageFilingStatus.InPqArea);
                }
                else
                {
                    var conversationMessage = await _orchestrator.AddMessageToPatientRecordAsync(request);
                    SetMessageFilingStatus(conversationMessage);
                }
            }
            catch (Exception)
            {
                _logger.Error($"Unable to create import patient record for message=[{request.MessageSource.MessageId}]{MyGpLoggingConstants.PatientRecordEntity}", MyGpLoggingConstants.PatientRecordLogCategory);
                PqName = MessageFilingStatus.None.ToHumanizedFilingStatus();
                throw;
            }
        }

        public bool CanAddMessageToPatientRecord
        {
            get => (ClinicalRecordStatusDetails?.PortType == PortTypes.PortTypeJournal
                   || ClinicalRecordStatusDetails?.PortDescription == PortTypes.PortTypePrescription)
                && Messages.Any(m => m.MessageSource == MessageSource.External)
                && _buddyState.IsOnline;
        }

        public bool ShouldIncludeAttachments
        {
            get => _shouldIncludeAttachments;
            set
            {
                if (_shouldIncludeAttachments == value)
                {
                    return;
                }

                _shouldIncludeAttachments = value;
                OnPropertyChanged();
            }
        }

        public string StatusToolTip
        {
            get
            {
                if (!HasStatusChanges)
                {
                    return null;
                }

                var format = "{0} by {1} on {2}";

                return string.Format(format, Status, LastStatusChangedByName, LastStatusChangeTime.ToLocalTime());
            }
        }

        private bool CanExecuteCancelScheduledMessage()
        {
            return true;
        }

        private async Task ExecuteCancelScheduledMessageAsync()
        {
            await CancelScheduledMessageAsyc();
        }

        private bool CanExecuteReplyToPatientMessage()
        {
            return true;
        }

        private async Task ExecuteReplyToPatientMessageAsync()
        {
            await _orchestrator.ReplyToPatientAsync();
        }

        private async Task CancelScheduledMessageAsyc()
        {
            try
            {
                if (MessageDateTime < DateTime.Now)
                {
                    WidgetMessageDialogs.Display("Cancel scheduled message", "This scheduled message has already been sent and can no longer be cancelled.", string.Empty, string.Empty, Id, DisplayMessageType.Information);
                    return;
                }

                await _orchestrator.CancelScheduledMessageAsync(ConversationId);
                _eventAggregator.Publish(new ConversationStatusChangedEvent(this));
            }
            catch (Exception ex)
            {
                _logger.Exception(ex, MyGpLoggingConstants.ConversationLogCategory, "Unable to CancelScheduled message for conversation");
                ShowError((int)ErrorConstants.ErrorReference.NotAbleToRetriveLastMessage, ex);
            }
        }

        private async Task ExecuteShowAssignCommand()
        {
            try
            {
                IsEditing = true;

                AssignViewModel.AssignViewRequestClose += AssignViewModel_AssignViewRequestClose;
                AssignViewModel.AssignViewAssignTriage += AssignViewModel_AssignViewAssignTriage;

                var colleagues = await _tordeNiaConnectRepository.GetUsersAndTeamsAsync(_buddyState.Organisation.Id);

                AssignViewModel.Prime(colleagues);

                IsEditing = false;
                IsAssigning = true;
            }
            catch (Exception ex)
            {
                _logger.Exception(ex, MyGpLoggingConstants.ConversationLogCategory, MyGpLoggingConstants.ConversationEntity);
                ShowError((int)ErrorConstants.ErrorReference.AssignConversation, ex);
            }
        }

        private void AssignViewModel_AssignViewRequestClose(object sender, EventArgs e)
        {
            AssignViewModel.AssignViewRequestClose -= AssignViewModel_AssignViewRequestClose;
            AssignViewModel.AssignViewAssignTriage -= AssignViewModel_AssignViewAssignTriage;

            IsAssigning = false;
            IsEditing = false;
        }

        private async void AssignViewModel_AssignViewAssignTriage(object sender, AssignRequestArgs e)
        {
            var assignmentSuccess = false;
            TriageEntity triageEntity = (TriageEntity)e.Assignee;
            try
            {
                var conversation = await _orchestrator.GetAsync(ConversationId);
                if (conversation.Assigned.Teams?.Count() <= 1 && conversation.Assigned.Users?.Count() <= 1)
                {
                    await _orchestrator.UpdateAssignedAsync(ConversationId, triageEntity);
                }
                else if (conversation.Assigned.Teams?.Count() > 1)
                {
                    await _orchestrator.AssignConversationAsync(ConversationId, conversation.Assigned.Teams.First().ToTriageEntity());
                }
                else if (conversation.Assigned.Users?.Count() > 1)
                {
                    await _orchestrator.AssignConversationAsync(ConversationId, conversation.Assigned.Users.First().ToTriageEntity());
                }

                if (triageEntity.IsUser)
                {
                    await _orchestrator.AssignToMeAsync(ConversationId);
                }
                else
                {
                    await _orchestrator.AssignToTeamAsync(ConversationId, triageEntity);
                }

                IsAssigning = false;
                IsEditing = false;
                assignmentSuccess = true;
            }
            catch (Exception ex)
            {
                _logger.Exception(ex, MyGpLoggingConstants.ConversationLogCategory, MyGpLoggingConstants.ConversationEntity);
                ShowError((int)ErrorConstants.ErrorReference.AssignConversation, ex);
            }

            if (assignmentSuccess)
            {
                try
                {
                    if (triageEntity.FullName == "Completed")
                    {
                        await _orchestrator.CompleteConversationAsync(Id);
                    }
                    else
                    {
                        await _orchestrator.UnCompleteConversationAsync(Id);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Exception(ex, MyGpLoggingConstants.ConversationLogCategory, MyGpLoggingConstants.ConversationEntity);
                    ShowError((int)ErrorConstants.ErrorReference.CompleteConversation, ex);
                }
            }

            AssignViewModel.AssignViewRequestClose -= AssignViewModel_AssignViewRequestClose;
            AssignViewModel.AssignViewAssignTriage -= AssignViewModel_AssignViewAssignTriage;

            await Refresh();
        }

        private async Task Refresh()
        {
            try
            {
                Conversation conversation = await _orchestrator.GetAsync(ConversationId);
                SetDetail(conversation);
            }
            catch (Exception ex)
            {
                _logger.Exception(ex, MyGpLoggingConstants.ConversationLogCategory, MyGpLoggingConstants.ConversationEntity);
                ShowError((int)ErrorConstants.ErrorReference.RefreshConversation, ex);
            }
        }

        private bool CanExecuteAddToMessagePatientRecordCommand(object arg)
        {
            return CanAddMessageToPatientRecord;
        }

        private async Task ExecuteSwapPatientAsync()
        {
            try
            {
                _dispatchProvider.Invoke(
                    () => IsSwitchingPatient = true);
                _backgroundTask = Task.Run(() => SwitchPatientOnTheBackground());
            }
            catch (Exception)
            {
                _dispatchProvider.Invoke(
                    () => IsSwitchingPatient = false);
            }
        }

        private void SwitchPatientOnTheBackground()
        {
            var patientSelected = _buddyState.ActivePatient.IsSamePatient(PatientId);
            _dispatchProvider.Invoke(
                () => IsSwitchingPatient = false);
            if (!patientSelected)
            {
                _dispatchProvider.Invoke(
                    () =>
                    {
                        var response = _userConfirmationProvider.RequestConfirmation(this, "Please confirm you wish to select this patient, this will replace your currently active patient selection", "Swap patient?");
                    });
            }
        }

        private void ClinicalSystem_PatientChanged(object sender, Patient.PatientUpdate e)
        {
            _dispatchProvider.Invoke(() =>
            {
                SwapPatientCommand.RaiseCanExecuteChanged();
            });
        }

        public bool IsSwitchingPatient
        {
            get => _isSwitchingPatient;
            set
            {
                SetProperty(ref _isSwitchingPatient, value);
                OnPropertyChanged(nameof(IsSwitchingPatient));
            }
        }
        public string SwapPatientTooltip
        {
            get => _swapPatientTooltip;
            set
            {
                SetProperty(ref _swapPatientTooltip, value);
                OnPropertyChanged(nameof(SwapPatientTooltip));
            }
        }
        private bool CanSwapPatient(object arg)
        {
            if (!_buddyState.IsOnline)
            {
                SwapPatientTooltip = "No internet connection";
                return false;
            }

            if (_buddyState.ActivePatient != null)
            {
                if (string.Compare(_buddyState.ActivePatient.Id, PatientId) == 0)
                {
                    SwapPatientTooltip = "This is the patient";
                    return false;
                }
            }

            SwapPatientTooltip = "Change the patient";
            return true;
        }

        private async Task ExecuteAddToMessagePatientRecordAsync()
        {
            try
            {
                IsEditing = true;
                var request = _orchestrator.CreatePatientRecordMessageUpdateRequestFromViewModel(this, _buddyState.ActivePatient, _timeProvider.Now);
                await OrchestrateAddToPatientRecordAsync(request);
            }
            catch (BuddyException buddyException)
            {
                var event_message = $"Cannot add conversations to patient record!" +
                                    $"\nCause {buddyException.Message}" +
                                    $"\nLast published message source for conversation [{Id}] - " +
                                    $"\n{ClinicalRecordStatusDetails?.ClinicalSystem.SystemMessages}" +
                                    $"\n{Messages.ToLogStatement()}";
                _logger.Exception(buddyException, MyGpLoggingConstants.PatientRecordLogCategory, $"Unable to create patiend record entry for conversation=[{Id}]");
                _logger.Event(LogFile.ActionLog, MyGpLoggingConstants.PatientRecordLogCategory, MyGpLoggingConstants.PatientRecordEntity, event_message);
                ShowBuddyErrorMessage(buddyException);
            }
            catch (Exception ex)
            {
                var event_message = $"Cannot add conversations to patient record!" +
                                    $"\nCause {ex.Message}" +
                                    $"\nLast published message source for conversation [{Id}] - " +
                                    $"\n{ClinicalRecordStatusDetails?.ClinicalSystem.SystemMessages}" +
                                    $"\n{Messages.ToLogStatement()}";
                _logger.Exception(ex, MyGpLoggingConstants.ConversationLogCategory, $"Unable to update or save to patien record conversation=[{Id}]");
                _logger.Event(LogFile.ActionLog, MyGpLoggingConstants.ConversationLogCategory, MyGpLoggingConstants.ConversationEntity, event_message);
                ShowError((int)ErrorConstants.ErrorReference.AddMessageToPatientRecord, ex);
            }
            finally
            {
                IsEditing = false;
            }
        }
    }
}
