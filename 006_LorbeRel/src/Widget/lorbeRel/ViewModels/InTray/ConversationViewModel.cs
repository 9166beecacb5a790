/*
 * Holds the state and actions for one in-tray conversation with a patient. UpdateDetail or Refresh
 * passes a Conversation to SetDetail. SetDetail copies the patient fields, rebuilds Messages, sets
 * the last status change and derives ClinicalRecordStatusDetails from the latest patient message.
 * ClinicalRecordStatusDetails, Messages and clinical-system availability decide
 * CanAddMessageToPatientRecord. The commands call IInTrayOrchestrator and set IsEditing while they
 * wait, to close, reopen, assign, cancel or file to the patient record. Status changes and
 * scheduled-message cancellations publish ConversationStatusChangedEvent through the event
 * aggregator. The shared AssignViewModel gets its event handlers each time the assign panel opens
 * and loses them when it closes, completes or fails.
 */
using TordeNia.DataAccess;
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.Data;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Exceptions;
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

namespace TordeNia.Widget.ViewModels.InTray
{
    public partial class ConversationViewModel : ViewModelBase, IConversationViewModel
    {
        /// <summary>
        /// Error numbers shown to the user in error dialogs, so they can quote them when reporting
        /// a problem.
        /// </summary>
        private enum ErrorReference
        {
            /// <summary>
            /// Starting at 1 numbers the rest in order: NotAbleToRetriveLastMessage is 2,
            /// AssignConversation 3, CompleteConversation 4, RefreshConversation 5,
            /// AddMessageToPatientRecord 6 and UpdateConversationMessage 7.
            /// </summary>
            ChangeConversationStatus = 1,
            NotAbleToRetriveLastMessage,
            AssignConversation,
            CompleteConversation,
            RefreshConversation,
            AddMessageToPatientRecord,
            UpdateConversationMessage
        }

        private const string ErrorText = "Sorry something went wrong saving to the record. Please contact support";

        /// <summary>
        /// Matches HTML line breaks in any letter case: "&lt;br&gt;", "&lt;br/&gt;", "&lt;br /&gt;"
        /// and a paragraph boundary "&lt;/p&gt;&lt;p&gt;". SetMessagePreview uses it.
        /// </summary>
        private readonly Regex _lineBreakPattern;
        /// <summary>
        /// Source of "now" for the saving timestamps in ClinicalRecordStatusDetails. It is
        /// protected, so derived classes can use the same clock.
        /// </summary>
        protected readonly ITimeProvider _timeProvider;
        private readonly Func<IJoinCallViewModel> _joinCallViewModelFactory;
        private readonly Func<ISendMessageViewModel> _sendMessageViewModelFactory;
        private readonly IInTrayOrchestrator _orchestrator;
        /// <summary>
        /// Turns each message view model into a mapper for the patient-record request. See
        /// GetMessageMapper.
        /// </summary>
        private readonly IMessageViewModelToSourceMapperFactory _sourceMapperFactory;
        private readonly IImageViewerFactory _imageViewerFactory;
        private readonly ITordeNiaConnectRepository _tordeNiaConnectRepository;
        /// <summary>
        /// Shared application state read throughout: current user, current patient, clinical
        /// system, its availability and the login token.
        /// </summary>
        private readonly IBuddyState _buddyState;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Runs delegates through the dispatcher. The swap-patient background work and the
        /// PatientChanged handler use it to touch bound properties.
        /// </summary>
        private readonly IDispatchProvider _dispatchProvider;
        private readonly IBuddyLogger _logger;
        private readonly IUserConfirmationProvider _userConfirmationProvider;
        private string _title;
        private bool _isSparse;
        private string _firstName;
        private string _lastName;
        private string _patientNameAgeGender;
        private string _assignedTo;
        /// <summary>
        /// Stored as given. The MessageDateTime getter converts it to local time on each read.
        /// </summary>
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
        /// <summary>
        /// Filing state of the conversation in the clinical record. It feeds
        /// CanAddMessageToPatientRecord and the status text shown to the user.
        /// </summary>
        private ClinicalRecordStatusDetails _clinicalRecordStatusDetails;
        private bool _hasStatusChanges;
        private string _lastStatusChangedByName;
        private DateTime _lastStatusChangeTime;
        private bool _shouldIncludeAttachments;
        private IJoinCallViewModel _joinCallViewModel;
        /// <summary>
        /// Task started by ExecuteSwapPatientAsync. It is kept in this field rather than awaited by
        /// the command.
        /// </summary>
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
            Widget.InTray.IAssignViewModel assignViewModel,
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
            // Example: "Hi<br/>there" becomes "Hithere" and "a</p><p>b" becomes "ab" once
            // SetMessagePreview replaces the matches with an empty string.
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
            // Messages is created once and then only cleared and refilled. The handler re-raises
            // CanAddMessageToPatientRecord because that value depends on whether a
            // patient-authored message is present.
            Messages = new ObservableCollection<IMessageViewModel>();
            Messages.CollectionChanged += OnMessagesCollectionChanged;
            CloseConversationCommand = new RelayCommand(async _ => await ExecuteCloseConversationAsync());
            ReOpenConversationCommand = new RelayCommand(async _ => await ExecuteReOpenConversationAsync());
            // The can-execute predicate just returns CanAddMessageToPatientRecord, so the button
            // follows the same three conditions.
            AddMessageToPatientRecordCommand = new RelayCommand(async _ => await ExecuteAddToMessagePatientRecordAsync(), CanExecuteAddToMessagePatientRecordCommand);
            CancelScheduledMessageCommand = new CommandHandler(async () => await ExecuteCancelScheduledMessageAsync(), CanExecuteCancelScheduledMessage);
            ReplyToPatientCommand = new CommandHandler(async () => await ExecuteReplyToPatientMessageAsync(), CanExecuteReplyToPatientMessage);
            ShowAssignCommand = new RelayCommand(async _ => await ExecuteShowAssignCommand());
            // Typed as RelayCommand, not ICommand, so ClinicalSystem_PatientChanged can call
            // RaiseCanExecuteChanged on it.
            SwapPatientCommand = new RelayCommand(async _ => await ExecuteSwapPatientAsync(), CanSwapPatient);

            // Subscribes only when a clinical system exists. Without one, the swap command is
            // re-queried only by the UI, not on patient changes.
            if (_buddyState.ClinicalSystem != null)
            {
                _buddyState.ClinicalSystem.PatientChanged += ClinicalSystem_PatientChanged;
            }
        }

        /// <summary>
        /// True only when the most recent patient-authored message has at least one attachment. See
        /// GetHasPatientAttachments.
        /// </summary>
        public bool IsIncludeAttachmentsVisible
        {
            get
            {
                if (GetHasPatientAttachments())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Its setter also re-raises CanAddMessageToPatientRecord so bindings re-read it.
        /// </summary>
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

        /// <summary>
        /// Sorts by CreationTime and takes the last patient message. Staff messages are ignored
        /// even if they are newer. Example: patient messages at 09:00 with no attachments and 10:00
        /// with one image give true. No patient messages gives false.
        /// </summary>
        private bool GetHasPatientAttachments()
        {
            var lastPatientMessage = Messages
                .OrderBy(m => m.CreationTime)
                .LastOrDefault(m => m.AuthorType == MessageAuthorType.Patient);

            if (lastPatientMessage is null)
                return false;

            return lastPatientMessage.Attachments.Any();
        }

        /// <summary>
        /// Set by SetDetail. It identifies the patient to the clinical system when swapping patient
        /// and to the messaging window when replying.
        /// </summary>
        public string PatientClinicalSystemId { get; private set; }
        public ObservableCollection<IMessageViewModel> Messages { get; }
        /// <summary>
        /// Key for every orchestrator call this class makes. The caller sets it before any command
        /// runs.
        /// </summary>
        public string ConversationId { get; set; }
        /// <summary>
        /// Compared with _buddyState.CurrentPatient.PatientId to decide whether the swap command is
        /// enabled. Also copied into each attachment view model.
        /// </summary>
        public string PatientId { get; set; }
        /// <summary>
        /// Like Title and PatientGender, the setter notifies only when the value actually changes.
        /// </summary>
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
        /// <summary>
        /// Filled by SetDetail with ToShortDateString, so its format follows the current culture.
        /// </summary>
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
        /// <summary>
        /// Unlike the guarded setters above, IsSparse, FirstName and LastName raise PropertyChanged
        /// on every set, even with an equal value.
        /// </summary>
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

        /// <summary>
        /// The getter applies ToLocalTime to the stored value. In .NET that treats a Kind of
        /// Unspecified as UTC. The setter compares the raw stored values.
        /// CancelScheduledMessageAsyc compares this local value with DateTime.Now.
        /// </summary>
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

        /// <summary>
        /// Combined with ConversationFilter in ShowAssignedTo.
        /// </summary>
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
        /// <summary>
        /// Besides its own notification, it raises CanAddMessageToPatientRecord and Messages so
        /// anything bound through the message list re-reads the filing state.
        /// </summary>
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
        /// <summary>
        /// Like MessageDateTime, the getter returns the stored time converted to local time.
        /// </summary>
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
        /// <summary>
        /// True while the assign panel is open. ExecuteShowAssignCommand sets it only after users
        /// and teams have loaded. The close handler and the assign handler clear it.
        /// </summary>
        public bool IsAssigning
        {
            get => _isAssigning;
            private set
            {
                SetProperty(ref _isAssigning, value);
                OnPropertyChanged(nameof(IsAssigning));
            }
        }
        /// <summary>
        /// Busy flag raised around orchestrator calls. Each path that sets it also clears it in a
        /// finally block or a catch block.
        /// </summary>
        public bool IsEditing
        {
            get => _isEditing;
            private set
            {
                SetProperty(ref _isEditing, value);
                OnPropertyChanged(nameof(IsEditing));
            }
        }
        /// <summary>
        /// One injected assign view model reused for every opening. This class adds its handlers on
        /// each opening and removes them afterwards.
        /// </summary>
        public Widget.InTray.IAssignViewModel AssignViewModel { get; set; }
        public ConversationFilter ConversationFilter { get; set; }

        /// <summary>
        /// Close and reopen both go through UpdateConversationStatusAsync and differ only in the
        /// target status.
        /// </summary>
        private async Task ExecuteCloseConversationAsync()
        {
            await UpdateConversationStatusAsync(ConversationStatus.Closed);
        }

        private async Task ExecuteReOpenConversationAsync()
        {
            await UpdateConversationStatusAsync(ConversationStatus.Reopened);
        }

        /// <summary>
        /// Sets IsEditing, then asks the orchestrator to change the status. Failures are logged and
        /// shown with error number 1. The finally block clears IsEditing and publishes
        /// ConversationStatusChangedEvent even after a failure, so listeners reload either way.
        /// </summary>
        private async Task UpdateConversationStatusAsync(ConversationStatus status)
        {
            IsEditing = true;
            try
            {
                await _orchestrator.UpdateConversationStatusAsync(ConversationId, status);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                ShowError((int)ErrorReference.ChangeConversationStatus, ex);
            }
            finally
            {
                IsEditing = false;
                _eventAggregator.Publish(new ConversationStatusChangedEvent(this));
            }
        }

        /// <summary>
        /// True for the AllReplies or MyReplies conversation filter, or for the All filter when the
        /// status filter is AllReplies. Example: All with any other status filter gives false.
        /// </summary>
        public bool ShowAssignedTo => ConversationFilter == ConversationFilter.AllReplies
                               || ConversationFilter == ConversationFilter.MyReplies
                               || (ConversationFilter == ConversationFilter.All && ConversationStatusFilter == ConversationStatusFilter.AllReplies);

        /// <summary>
        /// Casts to the concrete Conversation, so any other IConversation implementation throws
        /// InvalidCastException here.
        /// </summary>
        public void UpdateDetail(IConversation conversation)
        {
            var convo = (Conversation)conversation;
            SetDetail(convo);

            // The read mark is sent without waiting, and its task is discarded. IsRead is set
            // locally right away, overriding the false that SetDetail just copied.
            if (!convo.IsRead)
            {
                _ = _orchestrator.MarkCoversationAsReadAsync(ConversationId);
                IsRead = true;
            }
        }

        /// <summary>
        /// The order matters. Messages must be rebuilt before SetFilingStatus, because
        /// SetMessageFilingStatus updates the matching message view models by Id. Clear and each
        /// Add raise CollectionChanged, which re-notifies CanAddMessageToPatientRecord each time.
        /// </summary>
        private void SetDetail(Conversation conversation)
        {
            PatientClinicalSystemId = conversation.PatientClinicalSystemId;
            NhsNumber = conversation.PatientNhsNumber;
            PatientGender = conversation.PatientGender;
            DateOfBirth = conversation.PatientDateOfBirth.ToShortDateString();
            IsRead = conversation.IsRead;

            Messages.Clear();
            foreach (var message in conversation.Messages)
            {
                Messages.Add(CreateMessageViewModel(message, _orchestrator, _imageViewerFactory, OwningWindow, PatientId));
            }

            SetConversationStatusMessage(conversation);
            SetFilingStatus(conversation);
        }

        /// <summary>
        /// Static and internal, so it depends only on its arguments. Patient-authored messages
        /// become incoming view models. Any other author type becomes an outgoing view model whose
        /// delivery status is set first.
        /// </summary>
        internal static IMessageViewModel CreateMessageViewModel(ConversationMessage message, IInTrayOrchestrator orchestrator, IImageViewerFactory imageViewerFactory, System.Windows.Window owningWindow, string patientId)
        {
            MessageViewModel viewModel;
            if (message.AuthorType == MessageAuthorType.Patient)
            {
                viewModel = new IncomingMessageViewModel();
            }
            else
            {
                var outgoing = new OutgoingMessageViewModel();
                // A null SentViaChannel is passed as an empty string here, but SentViaChannel is
                // later assigned its raw value.
                outgoing.SetDeliveryStatus(message.DeliveryStatus, message.SentViaChannel ?? string.Empty, message.CreatedAt, message.SentAt, message.DeliveryTime, message.ReadTime);
                viewModel = outgoing;
            }

            viewModel.Id = message.Id;
            viewModel.MessageText = message.MessageText;
            viewModel.Author = new PersonViewModel { Title = message.AuthorTitle, FirstName = message.AuthorFirstName, LastName = message.AuthorLastName };
            viewModel.CreationTime = message.CreatedAt;
            viewModel.FilingStatus = message.FilingStatus;
            viewModel.RecipientPhoneNumber = message.RecipientPhoneNumber;
            viewModel.RecipientEmailAddress = message.RecipientEmailAddress;
            viewModel.SentViaChannel = message.SentViaChannel;
            viewModel.DeliveryStatus = message.DeliveryStatus;
            viewModel.DeliveryTime = message.DeliveryTime;
            viewModel.SentAt = message.SentAt;
            // A missing reader id is stored as 0.
            viewModel.ReadById = message.ReadById ?? 0;
            viewModel.ReadByName = message.ReadByName;
            viewModel.ReadTime = message.ReadTime;

            // Each attachment view model gets the orchestrator, image viewer factory and window so
            // it can fetch and display the file itself. MessageId and PatientId tie it back to its
            // message and patient.
            foreach (var attachment in message.Attachments)
            {
                viewModel.Attachments.Add(new AttachmentViewModel(orchestrator, imageViewerFactory, owningWindow)
                {
                    Id = attachment.Id,
                    FileName = attachment.FileName,
                    AttachmentSizeInBytes = attachment.FileSizeInBytes,
                    Status = attachment.Status,
                    MessageId = message.Id,
                    PatientId = patientId,
                    IsExpired = attachment.IsExpired
                });
            }

            return viewModel;
        }

        private string GetAssignedDetails(Assigned assigned)
        {
            if (assigned.Teams != null && assigned.Teams.Count > 0)
            {
                return string.Join("; ", assigned.Teams.Select(t => t.Name));
            }

            if (assigned.Users != null && assigned.Users.Count > 0)
            {
                return string.Join("; ", assigned.Users.Select(u => u.Name));
            }

            return "Completed";
        }

        /// <summary>
        /// Maps a message's filing state to ClinicalRecordStatusDetails. NotFiled becomes NotSaved
        /// through SetPqFilingStatus. Filing becomes Saving with the current user's name (null
        /// without a user) and now. Filed becomes Saved with the clinician and filing time from the
        /// update log, or DateTime.MinValue if either is missing. Other values leave the details
        /// alone. Virtual so a derived class can change the mapping.
        /// </summary>
        public virtual void SetMessageFilingStatus(ConversationMessage message)
        {
            var currentStatus = message.FilingStatus;
            switch (currentStatus)
            {
                case MessageFilingStatus.NotFiled:
                    SetPqFilingStatus(MessageFilingStatus.NotFiled);
                    break;
                case MessageFilingStatus.Filing:
                    ClinicalRecordStatusDetails = ClinicalRecordStatusDetails.GetSaving(_buddyState.CurrentUser?.FullName, _timeProvider.Now);
                    break;
                case MessageFilingStatus.Filed:
                    ClinicalRecordStatusDetails = ClinicalRecordStatusDetails.GetSaved(message.PatientRecordUpdateLog?.Clinician?.ToString(), message.PatientRecordUpdateLog?.FilingTime ?? DateTime.MinValue);
                    break;
            }

            // Only view models deriving from MessageViewModel and sharing the message Id get the
            // new FilingStatus. Other IMessageViewModel implementations are skipped.
            foreach (var messageViewModel in Messages.OfType<MessageViewModel>().Where(m => m.Id == message.Id))
            {
                messageViewModel.FilingStatus = message.FilingStatus;
            }
        }

        /// <summary>
        /// Filing state for PQ conversations: NotFiled gives NotSaved, Filing or Filed gives Sent.
        /// Any other value leaves ClinicalRecordStatusDetails unchanged.
        /// </summary>
        public void SetPqFilingStatus(MessageFilingStatus status)
        {
            if (status == MessageFilingStatus.NotFiled)
            {
                ClinicalRecordStatusDetails = ClinicalRecordStatusDetails.GetNotSaved();
                return;
            }
            else if (status == MessageFilingStatus.Filing || status == MessageFilingStatus.Filed)
            {
                ClinicalRecordStatusDetails = ClinicalRecordStatusDetails.GetSent();
                return;
            }
        }

        /// <summary>
        /// Null text gives "No message text". Otherwise line-break tags are removed without adding
        /// spaces, so "Hello&lt;BR&gt;World" becomes "HelloWorld".
        /// </summary>
        public void SetMessagePreview(string fullText)
        {
            MessagePreview = (fullText is null)
                ? "No message text"
                : _lineBreakPattern.Replace(fullText, string.Empty);
        }

        /// <summary>
        /// Lets outside code re-raise CanAddMessageToPatientRecord when clinical-system
        /// availability changes, since this class does not observe that flag itself.
        /// </summary>
        public void RefreshClinicalSystemState()
        {
            OnPropertyChanged(nameof(CanAddMessageToPatientRecord));
        }

        /// <summary>
        /// Takes the latest log entry by ChangeTime. An empty log resets to DateTime.MinValue, an
        /// empty name and HasStatusChanges false, which makes StatusToolTip return null. A null log
        /// would make OrderBy throw ArgumentNullException.
        /// </summary>
        private void SetConversationStatusMessage(Conversation conversation)
        {
            var lastStatusChange = conversation
                .StatusChangeLog
                .OrderBy(l => l.ChangeTime)
                .LastOrDefault();
            if (lastStatusChange != null)
            {
                LastStatusChangeTime = lastStatusChange.ChangeTime;
                LastStatusChangedByName = lastStatusChange.Clinician.ToString();
                HasStatusChanges = true;
            }
            else
            {
                LastStatusChangeTime = DateTime.MinValue;
                LastStatusChangedByName = string.Empty;
                HasStatusChanges = false;
            }
        }

        /// <summary>
        /// The cast to a nullable type makes LastOrDefault return null rather than a default struct
        /// when there are no patient messages. In that case ClinicalRecordStatusDetails keeps
        /// whatever value it already had.
        /// </summary>
        private void SetFilingStatus(Conversation conversation)
        {
            var lastMessage = conversation.Messages
                .Where(m => m.AuthorType == MessageAuthorType.Patient)
                .OrderBy(m => m.CreatedAt)
                .Cast<ConversationMessage?>()
                .LastOrDefault();
            if (!lastMessage.HasValue)
            {
                return;
            }

            SetMessageFilingStatus(lastMessage.Value);
        }

        /// <summary>
        /// Select is lazy, so the mappers are made when the request enumerates them. Every message
        /// is mapped, not just patient ones.
        /// </summary>
        private IEnumerable<IMessageVieModelToSourceMapper> GetMessageMapper()
        {
            return Messages.Select(m => _sourceMapperFactory.Get(m));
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

        /// <summary>
        /// Generic error dialog carrying an ErrorReference number. A null exception gives empty
        /// detail text.
        /// </summary>
        private void ShowError(int errorNo, Exception ex)
        {
            var title = "An error occurred";
            var errorText = "Sorry, something went wrong. Please report this error.";
            var exceptionText = ex?.Message ?? string.Empty;
            DialogHandler.DisplayErrorMessage(title, errorText, exceptionText, string.Empty, errorNo.ToString(), OwningWindow);
        }

        /// <summary>
        /// Used for patient-record save failures. It always shows error number 7.
        /// </summary>
        private void ShowBuddyErrorMessage(Exception ex)
        {
            var title = "Save patient record error";
            var errorText = $"Sorry, something went wrong and patient record is not updated.";
            var exceptionText = ex.Message;
            var errorNo = (int)ErrorReference.UpdateConversationMessage;
            DialogHandler.DisplayErrorMessage(title, errorText, exceptionText, string.Empty, errorNo.ToString(), OwningWindow);
        }

        /// <summary>
        /// Shows Saving first so the user sees progress. A PQ conversation files only the first
        /// message of the request by Id, then shows Sent. Otherwise the orchestrator returns the
        /// updated message, and its filing state sets the details. Any failure logs the latest
        /// patient reply id, resets to NotSaved and rethrows, so the caller chooses the dialog.
        /// </summary>
        private async Task OrchestrateAddToPatientRecordAsync(PatientRecordMessageUpdateRequest request)
        {
            try
            {
                ClinicalRecordStatusDetails = ClinicalRecordStatusDetails.GetSaving(_buddyState.CurrentUser.FullName, _timeProvider.Now);

                if (IsPq)
                {
                    await _orchestrator.AddPqToClinicalRecordAsync(request.Messages.First().Id);
                    SetPqFilingStatus(MessageFilingStatus.Filing);
                }
                else
                {
                    var conversationMessage = await _orchestrator.AddToPatientRecordAsync(request);
                    SetMessageFilingStatus(conversationMessage);
                }
            }
            catch (Exception)
            {
                _logger.Error($"Unable to create import patient record for message=[{request.GetLatestPatientReply().Id}]");
                ClinicalRecordStatusDetails = ClinicalRecordStatusDetails.GetNotSaved();
                throw;
            }
        }

        /// <summary>
        /// All three must hold. The record is not already Saved, and null details count as not
        /// Saved. At least one message is patient-authored. The clinical system is available.
        /// Example: a Saving status with a patient message and the system available gives true.
        /// </summary>
        public bool CanAddMessageToPatientRecord
        {
            get => ClinicalRecordStatusDetails?.Status != ClinicalRecordStatus.Saved
                && Messages.Any(m => m.AuthorType == MessageAuthorType.Patient)
                && _buddyState.IsClinicalSystemAvailable;
        }

        /// <summary>
        /// Copied into PatientRecordMessageUpdateRequest when filing, to say whether attachments go
        /// to the record too.
        /// </summary>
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

        /// <summary>
        /// Formats as "&lt;Status&gt; by &lt;name&gt; on &lt;local time&gt;". Returns null when no
        /// status change is recorded.
        /// </summary>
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

        /// <summary>
        /// Takes the newest message of any author by CreationTime. It publishes a request to open
        /// the messaging window for this patient, replying to that message. With no messages, the
        /// message id and time are null.
        /// </summary>
        private async Task ExecuteReplyToPatientMessageAsync()
        {
            var lastMessage = Messages.OrderBy(m => m.CreationTime).LastOrDefault();
            _eventAggregator.Publish(new ShowMessagingWindowEvent(this, PatientClinicalSystemId, string.Empty, lastMessage?.Id, lastMessage?.CreationTime.ToString(), false, 0, null));
        }

        /// <summary>
        /// When the scheduled time is already past, it informs the user and returns without calling
        /// the orchestrator. Otherwise it cancels and publishes ConversationStatusChangedEvent so
        /// listeners reload. Failures are logged and shown through ShowError.
        /// </summary>
        private async Task CancelScheduledMessageAsyc()
        {
            try
            {
                if (MessageDateTime < DateTime.Now)
                {
                    DialogHandler.DisplayInformationMessage("This scheduled message has already been sent and can no longer be cancelled.", OwningWindow, DisplayMessageType.Information);
                    return;
                }

                await _orchestrator.CancelScheduledMessageAsync(ConversationId);
                _eventAggregator.Publish(new ConversationStatusChangedEvent(this));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to CancelScheduled message for conversation");
                ShowError((int)ErrorReference.NotAbleToRetriveLastMessage, ex);
            }
        }

        /// <summary>
        /// Handlers are attached before the load so the panel's events reach this instance once it
        /// opens. Users and teams load with the login token, then IsEditing gives way to
        /// IsAssigning. On failure both handlers are removed, so the next opening does not add a
        /// second subscription and run the handlers twice.
        /// </summary>
        private async Task ExecuteShowAssignCommand()
        {
            try
            {
                IsEditing = true;

                AssignViewModel.AssignViewRequestClose += AssignViewModel_AssignViewRequestClose;
                AssignViewModel.AssignViewAssignTriage += AssignViewModel_AssignViewAssignTriage;

                AssignViewModel.Items = await _tordeNiaConnectRepository.GetUsersAndTeamsAsync(_buddyState.LoggedInToken);
                AssignViewModel.RefreshUsersAndTeams();

                IsEditing = false;
                IsAssigning = true;
            }
            catch (Exception ex)
            {
                AssignViewModel.AssignViewRequestClose -= AssignViewModel_AssignViewRequestClose;
                AssignViewModel.AssignViewAssignTriage -= AssignViewModel_AssignViewAssignTriage;
                IsEditing = false;
                _logger.Error(ex, ex.Message);
                ShowError((int)ErrorReference.AssignConversation, ex);
            }
        }

        /// <summary>
        /// The panel closed without an assignment: removes both handlers and clears both flags.
        /// </summary>
        private void AssignViewModel_AssignViewRequestClose(object sender, EventArgs e)
        {
            AssignViewModel.AssignViewRequestClose -= AssignViewModel_AssignViewRequestClose;
            AssignViewModel.AssignViewAssignTriage -= AssignViewModel_AssignViewAssignTriage;

            IsAssigning = false;
            IsEditing = false;
        }

        /// <summary>
        /// Runs in two phases. First it assigns to a user or a team depending on IsTeam. Only if
        /// that succeeds does it mark the conversation completed or not completed. Each phase
        /// reports its own error number, 3 or 4. Handlers are removed after either outcome, and the
        /// detail is then reloaded.
        /// </summary>
        private async void AssignViewModel_AssignViewAssignTriage(object sender, AssignRequestArgs e)
        {
            var assignmentSuccess = false;
            TriageEntity triageEntity = (TriageEntity)e.Assignee;
            try
            {
                if (!triageEntity.IsTeam)
                {
                    await _orchestrator.AssignConversationToUserAsync(ConversationId, triageEntity.Id);
                }
                else
                {
                    await _orchestrator.AssignConversationToTeamAsync(ConversationId, triageEntity.Id);
                }

                IsAssigning = false;
                IsEditing = false;
                assignmentSuccess = true;
            }
            catch (Exception ex)
            {
                IsAssigning = false;
                IsEditing = false;
                _logger.Error(ex, ex.Message);
                ShowError((int)ErrorReference.AssignConversation, ex);
            }

            if (assignmentSuccess)
            {
                try
                {
                    // An entity named "Completed" completes the conversation. Any other entity
                    // un-completes it.
                    if (triageEntity.Name == "Completed")
                    {
                        await _orchestrator.CompleteConversationAsync(ConversationId);
                    }
                    else
                    {
                        await _orchestrator.UnCompleteConversationAsync(ConversationId);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                    ShowError((int)ErrorReference.CompleteConversation, ex);
                }
            }

            AssignViewModel.AssignViewRequestClose -= AssignViewModel_AssignViewRequestClose;
            AssignViewModel.AssignViewAssignTriage -= AssignViewModel_AssignViewAssignTriage;

            await Refresh();
        }

        /// <summary>
        /// Reloads the detail through SetDetail. Unlike UpdateDetail, it does not mark the
        /// conversation read. Failures show error number 5.
        /// </summary>
        private async Task Refresh()
        {
            try
            {
                Conversation conversation = await _orchestrator.GetConversationDetailAsync(ConversationId);
                SetDetail(conversation);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                ShowError((int)ErrorReference.RefreshConversation, ex);
            }
        }

        private bool CanExecuteAddToMessagePatientRecordCommand(object arg)
        {
            return CanAddMessageToPatientRecord;
        }

        /// <summary>
        /// IsSwitchingPatient is set through the dispatcher, then the check runs on the thread
        /// pool. The catch covers only starting that task, not the work inside it.
        /// </summary>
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

        /// <summary>
        /// Compares the active patient with this conversation's patient. With no active patient the
        /// result is false unless PatientId is also null. It clears IsSwitchingPatient, then asks
        /// for confirmation through the dispatcher when the patient differs. Only a confirmed
        /// answer makes the clinical system show the patient by PatientClinicalSystemId.
        /// </summary>
        private void SwitchPatientOnTheBackground()
        {
            var patientSelected = _buddyState.CurrentPatient?.PatientId == PatientId;
            _dispatchProvider.Invoke(
                () => IsSwitchingPatient = false);
            if (!patientSelected)
            {
                _dispatchProvider.Invoke(
                    () =>
                    {
                        _ = _userConfirmationProvider.ConfirmAsync(this, "Please confirm you wish to select this patient, this will replace your currently active patient selection", "Swap patient?")
                            .ContinueWith(response => { if (response.Result) _buddyState.ClinicalSystem.ShowPatientInClinicalSystem(PatientClinicalSystemId); });
                    });
            }
        }

        /// <summary>
        /// Re-queries the swap command through the dispatcher whenever the clinical system changes
        /// patient. That re-runs CanSwapPatient and updates its tooltip.
        /// </summary>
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
        /// <summary>
        /// Sets SwapPatientTooltip on each evaluation. If the system is unavailable it returns
        /// false with "No internet connection". If the active patient has the same id
        /// (culture-sensitive, case-sensitive compare) it returns false with "This is the patient".
        /// Otherwise it returns true with "Change the patient", including when there is no active
        /// patient.
        /// </summary>
        private bool CanSwapPatient(object arg)
        {
            if (!_buddyState.IsClinicalSystemAvailable)
            {
                SwapPatientTooltip = "No internet connection";
                return false;
            }

            if (_buddyState.CurrentPatient != null)
            {
                if (string.Compare(_buddyState.CurrentPatient.PatientId, PatientId) == 0)
                {
                    SwapPatientTooltip = "This is the patient";
                    return false;
                }
            }

            SwapPatientTooltip = "Change the patient";
            return true;
        }

        /// <summary>
        /// Builds the request from both patient ids, mappers for all messages and the attachments
        /// flag, then files through OrchestrateAddToPatientRecordAsync. When that rethrows, the
        /// Description logged is the NotSaved state it set. BuddyException is caught first and
        /// shows error number 7. Any other exception shows error number 6. IsEditing is cleared in
        /// every case.
        /// </summary>
        private async Task ExecuteAddToMessagePatientRecordAsync()
        {
            try
            {
                IsEditing = true;
                var request = new PatientRecordMessageUpdateRequest(PatientId, PatientClinicalSystemId, GetMessageMapper(), ShouldIncludeAttachments);
                await OrchestrateAddToPatientRecordAsync(request);
            }
            catch (BuddyException buddyException)
            {
                var event_message = $"Cannot add conversations to patient record!" +
                                    $"\nCause {buddyException.Message}" +
                                    $"\nLast published message source for conversation [{ConversationId}] - " +
                                    $"\n{ClinicalRecordStatusDetails?.Description}";
                _logger.Error(buddyException, $"Unable to create patiend record entry for conversation=[{ConversationId}]");
                _logger.Info(event_message);
                ShowBuddyErrorMessage(buddyException);
            }
            catch (Exception ex)
            {
                var event_message = $"Cannot add conversations to patient record!" +
                                    $"\nCause {ex.Message}" +
                                    $"\nLast published message source for conversation [{ConversationId}] - " +
                                    $"\n{ClinicalRecordStatusDetails?.Description}";
                _logger.Error(ex, $"Unable to update or save to patien record conversation=[{ConversationId}]");
                _logger.Info(event_message);
                ShowError((int)ErrorReference.AddMessageToPatientRecord, ex);
            }
            finally
            {
                IsEditing = false;
            }
        }
    }
}
