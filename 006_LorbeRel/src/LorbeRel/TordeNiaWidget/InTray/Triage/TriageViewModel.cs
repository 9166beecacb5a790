/*
 * Drives the panel for one triage conversation. UpdateDetail or Refresh passes a TriageDetailItem
 * first to ReloadMetaData, which sets the status and flag filters, and then to ReloadData, which
 * fills the patient fields and rebuilds Messages as one timeline sorted by creation time. The
 * note, assign and reply commands each attach handlers to a child view model's events and set
 * IsEditing plus one mode flag. The matching handlers detach those events, clear the flags and
 * usually call Refresh to fetch the detail again through the orchestrator. ConversationId must be
 * set before any command runs, because every orchestrator call is keyed by it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using TordeNia.Common;
using TordeNia.DataAccess.Data;
using TordeNia.DataAccess.File;
using TordeNia.DataAccess.InTray.Triage;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.DataAccess.InTray.Triage;
using TordeNia.Widget.ViewModels;
using TordeNia.Widget.ViewModels.InTray;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.ViewModels.InTray.Triage;
using TordeNia.Widget.Views.ImageViewer;
using TordeNia.Widget.Common.Extensions;
using TordeNia.Widget.MessageDialogs;
using TordeNia.Widget.MyGPService.Repository;
using TordeNia.Widget.BuddyCommon;

namespace TordeNia.Widget.InTray.Triage
{
    public class TriageViewModel : ViewModelBase, IConversationViewModel
    {
        /// <summary>
        /// User-facing wording passed to the logger in several catch blocks. Dialogs get their own
        /// text from ShowError or DialogHandler.
        /// </summary>
        private const string ErrorText = "Sorry something went wrong saving to the record. " +
            "Please contact support";

        /// <summary>
        /// Replacement text that SetMessagePreview puts in place of each run of two line breaks.
        /// </summary>
        private const string _newLine = "\r\n";

        /// <summary>
        /// Matches two consecutive line breaks of the same style (CRLF CRLF, LF LF or CR CR). For
        /// example, "a\n\nb" becomes "a\r\nb" in the preview.
        /// </summary>
        private readonly Regex _lineBreakPattern = new Regex(@"\r\n\r\n|\n\n|\r\r");
        /// <summary>
        /// Last detail loaded by ReloadMetaData or ReloadData. Assignment removal, reply
        /// initialisation and the reply command's CanExecute read it, and it is null until the
        /// first load.
        /// </summary>
        private TriageDetailItem _triageDetailItem;

        private bool _isDisabled;
        /// <summary>
        /// Starts true; only the public setter changes it.
        /// </summary>
        private bool _isSparse = true;

        protected readonly ITimeProvider _timeProvider;
        private readonly IInTrayOrchestrator _orchestrator;
        private readonly IBuddyState _buddyState;
        private readonly IEventAggregator _eventAggregator;
        private readonly IBuddyLogger _logger;
        private readonly IImageViewerFactory _imageViewerFactory;
        private readonly ITordeNiaConnectRepository _tordeNiaConnectRepository;
        private string _title;
        private string _patientName;
        private string _description;
        private string _requestType;
        private string _patientNameAgeGender;
        private string _assignedTo;
        private DateTime _messageDateTime;
        private string _dateOfBirth;
        private ConversationStatus _status;
        private string _deliveryStatus;
        private DateTime? _deliveryTime;
        private string _nhsNumber;
        private string _patientGender;
        private ClinicalRecordStatusDetails _clinicalRecordStatusDetails;
        private bool _hasStatusChanges;
        private string _lastStatusChangedByName;
        private DateTime _lastStatusChangeTime;
        private bool _isSelected;
        private bool _isEditing;
        private bool _isAssigning;
        private bool _isAddingNote;
        private bool _isReplyingToPatient;
        private bool _isRead;

        /// <summary>
        /// Messages is created and subscribed to before anything can fill it, so every later Clear
        /// and Add re-raises IsIncludeAttachmentsVisible. Each async command lambda awaits with
        /// ConfigureAwait(true), so the work after the await resumes on the captured UI context,
        /// where the bound properties are changed.
        /// </summary>
        public TriageViewModel(
            Func<IPatientDetailsSource, IPatientDetailsViewModel> patientDetailsViewModelFactory,
            IPatientReplyViewModel patientReplyViewModel,
            IAssignViewModel assignViewModel,
            IAddNoteViewModel addNoteViewModel,
            ITimeProvider timeProvider,
            IInTrayOrchestrator orchestrator,
            IImageViewerFactory imageViewerFactory,
            ITordeNiaConnectRepository tordeNiaConnectRepository,
            IBuddyState buddyState,
            IEventAggregator eventAggregator,
            IBuddyLoggerFactory loggerFactory)
        {
            Messages = new ObservableCollection<IMessageViewModel>();
            _timeProvider = timeProvider;
            _orchestrator = orchestrator;
            _imageViewerFactory = imageViewerFactory;
            _tordeNiaConnectRepository = tordeNiaConnectRepository;
            _buddyState = buddyState;
            _eventAggregator = eventAggregator;
            _logger = loggerFactory.GetLoggerFor<ConversationViewModel>();

            PatientReplyViewModel = patientReplyViewModel;
            AssignViewModel = assignViewModel;
            AddNoteViewModel = addNoteViewModel;

            Messages.CollectionChanged += OnMessagesCollectionChanged;

            ShowAddNoteCommand = new RelayCommand(async _ => await ExecuteShowAddNoteCommand().ConfigureAwait(true));
            ShowAssignCommand = new RelayCommand(async _ => await ExecuteShowAssignCommand().ConfigureAwait(true));

            // The CanExecute check reads _triageDetailItem, so this command reports it cannot run
            // until a detail with a non-blank mobile number has been loaded.
            ShowReplyToPatientCommand = new CommandHandler(async () => await ExecuteShowReplyToPatientMessageAsync().ConfigureAwait(true), CanExecuteShowReplyToPatient);

            ToggleDoneStatusCommand = new RelayCommand(async _ => await ExecuteToggleDoneStatusCommandAsync().ConfigureAwait(true));
            // Runs synchronously; the command parameter is passed through as the flag value
            // string.
            UpdateFlaggedStatusCommand = new RelayCommand(ExecuteUpdateFlaggedStatusCommandAsync);
        }

        public IAddNoteViewModel AddNoteViewModel { get; set; }

        public IAssignViewModel AssignViewModel { get; set; }

        public IPatientReplyViewModel PatientReplyViewModel { get; set; }

        /// <summary>
        /// Passes the owner window on to the reply view model as well. AssignViewModel and
        /// AddNoteViewModel are not given it here.
        /// </summary>
        public override Window OwningWindow
        {
            get => base.OwningWindow;

            set
            {
                base.OwningWindow = value;
                PatientReplyViewModel.OwningWindow = value;
            }
        }


        /// <summary>
        /// Clears all four mode flags and detaches both reply handlers that
        /// ExecuteShowReplyToPatientMessageAsync attached. Each open attaches them again, so
        /// leaving them attached would make later events run the handlers more than once.
        /// </summary>
        private void PatientReplyViewModel_PatientReplyRequestClose(object sender, EventArgs e)
        {
            IsAddingNote = false;
            IsAssigning = false;
            IsEditing = false;
            IsReplyingToPatient = false;
            PatientReplyViewModel.PatientReplyRequestClose -= PatientReplyViewModel_PatientReplyRequestClose;
            PatientReplyViewModel.PatientReplyRequestSendMessage -= PatientReplyViewModel_PatientReplyRequestSendMessage;
        }

        /// <summary>
        /// The flags are cleared before the await so the reply pane hides while the reload runs.
        /// Refresh catches its own exceptions, so the detach lines after it are still reached.
        /// </summary>
        private async void PatientReplyViewModel_PatientReplyRequestSendMessage(object sender, EventArgs e)
        {
            IsReplyingToPatient = false;
            IsEditing = false;
            await Refresh();
            PatientReplyViewModel.PatientReplyRequestClose -= PatientReplyViewModel_PatientReplyRequestClose;
            PatientReplyViewModel.PatientReplyRequestSendMessage -= PatientReplyViewModel_PatientReplyRequestSendMessage;
        }


        public bool IsDisabled => _isDisabled;

        /// <summary>
        /// The setter is private, so only the assign command and its handlers change this.
        /// IsEditing is always set together with it.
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

        public bool IsAddingNote
        {
            get => _isAddingNote;
            private set
            {
                SetProperty(ref _isAddingNote, value);
                OnPropertyChanged(nameof(IsAddingNote));
            }
        }

        public bool IsReplyingToPatient
        {
            get => _isReplyingToPatient;
            private set
            {
                SetProperty(ref _isReplyingToPatient, value);
                OnPropertyChanged(nameof(IsReplyingToPatient));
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

        public ConversationFilter ConversationFilter { get; set; }

        /// <summary>
        /// True only when the record status is Awaiting and the latest patient-authored message has
        /// at least one attachment. Null status details gives false. Changes come from the
        /// ClinicalRecordStatusDetails setter and from Messages changes.
        /// </summary>
        public bool IsIncludeAttachmentsVisible => 
            ClinicalRecordStatusDetails?.Status == ClinicalRecordStatus.Awaiting
                ? GetHasPatientAttachments()
                : false;

        public ICommand ShowAddNoteCommand { get; }

        public ICommand ShowAssignCommand { get; }

        public ICommand ShowReplyToPatientCommand { get; }

        public ICommand ToggleDoneStatusCommand { get; }

        public ICommand UpdateFlaggedStatusCommand { get; }

        private void OnMessagesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsIncludeAttachmentsVisible));
        }

        /// <summary>
        /// Orders by CreationTime and takes the last patient-authored message. For example, patient
        /// messages at 09:00 with one attachment and at 10:00 with none give false, because only
        /// the 10:00 message is checked. No patient message gives false.
        /// </summary>
        private bool GetHasPatientAttachments()
        {
            var lastPatientMessage = Messages
                .OrderBy(m => m.CreationTime)
                .LastOrDefault(m => m.AuthorType == MessageAuthorType.Patient);

            return lastPatientMessage?.Attachments.Any() ?? false;
        }

        public string PatientClinicalSystemId { get; private set; }

        public ObservableCollection<IMessageViewModel> Messages { get; }

        public string ConversationId { get; set; }

        public string PatientId { get; set; }

        /// <summary>
        /// Skips the notification when the value is unchanged; the Title, PatientName, Description
        /// and RequestType setters below notify on every set.
        /// </summary>
        public string NhsNumber
        {
            get => _nhsNumber;
            set
            {
                if (_nhsNumber == value) { return; }

                _nhsNumber = value;
                OnPropertyChanged(nameof(NhsNumber));

            }
        }

        public string PatientGender
        {
            get => _patientGender;
            set
            {
                if (_patientGender == value) { return; }

                _patientGender = value;
                OnPropertyChanged(nameof(PatientGender));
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
                OnPropertyChanged(nameof(IsSparse));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string PatientName
        {
            get => _patientName;
            set
            {
                _patientName = value;
                OnPropertyChanged(nameof(PatientName));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public string RequestType
        {
            get => _requestType;
            set
            {
                _requestType = value;
                OnPropertyChanged(nameof(RequestType));
            }
        }

        public DateTime MessageDateTime
        {
            get => _messageDateTime;
            set
            {
                if (_messageDateTime == value) { return; }

                _messageDateTime = value;
                OnPropertyChanged(nameof(MessageDateTime));
            }
        }

        public string MessagePreview { get; private set; }

        public TriageStatusFilter TriageStatusFilter { get; set; }

        public ConversationStatus Status
        {
            get => _status;
            set
            {
                if (_status == value) { return; }

                _status = value;
                OnPropertyChanged(nameof(Status));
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

        public string LastReadDateTime { get; set; }

        /// <summary>
        /// CanAddMessageToPatientRecord and IsIncludeAttachmentsVisible both depend on Status, so
        /// they are re-raised whenever this is replaced.
        /// </summary>
        public ClinicalRecordStatusDetails ClinicalRecordStatusDetails
        {
            get => _clinicalRecordStatusDetails;
            protected set
            {
                SetProperty(ref _clinicalRecordStatusDetails, value);
                OnPropertyChanged(nameof(CanAddMessageToPatientRecord));
                OnPropertyChanged(nameof(IsIncludeAttachmentsVisible));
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
                if (_hasStatusChanges == value) { return; }

                _hasStatusChanges = value;
                OnPropertyChanged(nameof(HasStatusChanges));
            }
        }

        public string LastStatusChangedByName
        {
            get => _lastStatusChangedByName;
            set
            {
                if (_lastStatusChangedByName == value) { return; }

                _lastStatusChangedByName = value;
                OnPropertyChanged(nameof(LastStatusChangedByName));
            }
        }

        public DateTime LastStatusChangeTime
        {
            get => _lastStatusChangeTime;
            set
            {
                if (_lastStatusChangeTime == value) { return; }

                _lastStatusChangeTime = value;
                OnPropertyChanged(nameof(LastStatusChangeTime));
            }
        }

        public bool IsRead
        {
            get => _isRead;
            set => SetProperty(ref _isRead, value);
        }

        public string RecipientPhoneNumber { get; set; }

        /// <summary>
        /// The cast throws InvalidCastException for any IConversation that is not a
        /// TriageDetailItem. Metadata is loaded before the messages, and both steps store the
        /// detail in _triageDetailItem.
        /// </summary>
        public void UpdateDetail(IConversation conversation)
        {
            var details = (TriageDetailItem)conversation;
            ReloadMetaData(details);
            ReloadData(details);
        }

        public TriageFlagFilter Flagged { get; set; }

        public bool HasAttachments { get; set; }

        public string FlaggedText { get; set; }

        /// <summary>
        /// The status is Open unless DoneAt has a value. Flagged is parsed case-sensitively from
        /// the raw string, and null or a string matching no member falls back to Normal. These
        /// three are plain auto-properties, so their change notifications are raised by hand at the
        /// end.
        /// </summary>
        private void ReloadMetaData(TriageDetailItem details)
        {
            _triageDetailItem = details;
            TriageStatusFilter = TriageStatusFilter.Open;
            if (_triageDetailItem.Triage.DoneAt.HasValue)
            {
                TriageStatusFilter = TriageStatusFilter.Done;
            }
            Flagged = Enum.TryParse<TriageFlagFilter>(details.Triage.Flagged, out var flagged) ? flagged : TriageFlagFilter.Normal;
            FlaggedText = Flagged.ToString();

            OnPropertyChanged(nameof(Flagged));
            OnPropertyChanged(nameof(FlaggedText));
            OnPropertyChanged(nameof(TriageStatusFilter));
        }

        /// <summary>
        /// Builds the timeline in a local list, then clears Messages and adds the sorted items one
        /// at a time. Bindings therefore see one Clear followed by one Add per item.
        /// </summary>
        private void ReloadData(TriageDetailItem details)
        {
            var messages = new List<IMessageViewModel>();

            _triageDetailItem = details;

            RequestType = details.Triage.RequestType;
            NhsNumber = details.Patient.NhsNumber;
            Title = details.Patient.Title;
            PatientName = details.Patient.Name;
            PatientClinicalSystemId = details.Patient.PatientId;
            // Day first with zero padding; for example, 3 March 1980 becomes "03/03/1980".
            DateOfBirth = details.Patient.DateOfBirth.ToString("dd/MM/yyyy");
            RecipientPhoneNumber = details.Patient.MobileNumber;
            PatientGender = details.Patient.Gender;
            // Joins title, name, age and the first letter of the gender. For example, "Mr", "X Y",
            // 42, "Male" gives "Mr X Y, 42, M". An empty gender puts a space in the last slot.
            PatientNameAgeGender = string.Format(
                "{0} {1}, {2}, {3}",
                Title,
                PatientName,
                details.Patient.Age,
                string.IsNullOrEmpty(details.Patient.Gender) ? ' ' : details.Patient.Gender[0]);
            // A missing assignment block is replaced with a new Assigned so GetAssignedDetails
            // gets a non-null object.
            AssignedTo = GetAssignedDetails(details.Assigned ?? new Assigned());

            // The triage request itself becomes one timeline entry stamped with SendAt, so where
            // it lands after sorting depends on that time.
            var triageViewDetails = new TriageResponsesViewModel();
            triageViewDetails.CreationTime = details.Triage.SendAt;
            triageViewDetails.Triage = details;
            // The public Attachments collection is reset to empty on every reload. The request's
            // own files go onto the responses entry instead, and each is built with the owner
            // window current at that moment.
            Attachments = new ObservableCollection<Widget.ViewModels.InTray.IAttachmentViewModel>();
            triageViewDetails.Attachments = new ObservableCollection<Widget.ViewModels.InTray.Triage.IAttachmentViewModel>();

            details.Attachments?.ForEach(item => triageViewDetails.Attachments.Add(new Widget.ViewModels.InTray.Triage.AttachmentViewModel(_orchestrator, _imageViewerFactory, OwningWindow)
            {
                Id = item.Id,
                FileName = item.Filename,
                IsExpired = item.Expired
            }));

            messages.Add(triageViewDetails);

            // Each notice becomes an admin note entry carrying its text, time and author.
            details.Notices?.ForEach(note => messages.Add(new TriageAdminNoteViewModel
            {
                Note = note.Text,
                CreationTime = note.CreatedAt,
                Author = note.Author
            }));

            details.Triage.History?.ForEach(history =>
            {
                // Only a From value exactly equal to "patient" (case-sensitive) gives an incoming
                // message; any other value gives an outgoing one. The raw From value also becomes
                // the author's first name.
                MessageViewModel message = history.From == "patient" ? new IncomingMessageViewModel() : new OutgoingMessageViewModel();
                message.MessageText = history.Text;
                message.CreationTime = history.DateTime;
                message.Author = new PersonViewModel { FirstName = history.From };
                messages.Add(message);
            });

            Messages.Clear();

            // OrderBy is a stable sort, so entries with the same CreationTime keep their build
            // order: request first, then notes, then history.
            messages.OrderBy(m => m.CreationTime).ToList().ForEach(m => Messages.Add(m));
        }

        public ObservableCollection<Widget.ViewModels.InTray.IAttachmentViewModel> Attachments { get; set; }

        public ObservableCollection<Widget.ViewModels.InTray.Triage.AttachmentViewModel> Files { get; set; }

        /// <summary>
        /// Teams take precedence: users are listed only when there are no teams. For example, teams
        /// "Reception" and "Nurses" give "Reception; Nurses". If neither list has entries, the
        /// result is an empty string.
        /// </summary>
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

            return string.Empty;
        }

        /// <summary>
        /// A missing update log or clinician gives a null name and DateTime.MinValue as the time.
        /// Filing states not listed leave the current details unchanged.
        /// </summary>
        public virtual void SetMessageFilingStatus(ConversationMessage message)
        {
            switch (message.FilingStatus)
            {
                case MessageFilingStatus.NotFiled:
                    ClinicalRecordStatusDetails = ClinicalRecordStatusDetails.GetNotSaved();
                    break;
                case MessageFilingStatus.Filing:
                    ClinicalRecordStatusDetails = ClinicalRecordStatusDetails.GetSaving(message.PatientRecordUpdateLog?.Clinician?.ToString(), message.PatientRecordUpdateLog?.FilingTime ?? DateTime.MinValue);
                    break;
                case MessageFilingStatus.Filed:
                    ClinicalRecordStatusDetails = ClinicalRecordStatusDetails.GetSaved(message.PatientRecordUpdateLog?.Clinician?.ToString(), message.PatientRecordUpdateLog?.FilingTime ?? DateTime.MinValue);
                    break;
            }
        }

        /// <summary>
        /// Filing maps to Awaiting stamped with the local current time, which is the state that can
        /// turn on CanAddMessageToPatientRecord. Filed maps to Sent. Any other status leaves the
        /// details unchanged.
        /// </summary>
        public void SetPqFilingStatus(MessageFilingStatus status)
        {
            switch (status)
            {
                case MessageFilingStatus.Filing:
                    ClinicalRecordStatusDetails = ClinicalRecordStatusDetails.GetAwaiting(null, DateTime.Now);
                    break;
                case MessageFilingStatus.Filed:
                    ClinicalRecordStatusDetails = ClinicalRecordStatusDetails.GetSent();
                    break;
            }
        }

        public void SetMessagePreview(string fullText)
        {
            // A null input gives an empty preview. MessagePreview has a private setter and no
            // notification here, so bindings read it when they next query it.
            MessagePreview = _lineBreakPattern.Replace(fullText ?? "", _newLine);
        }

        /// <summary>
        /// Re-raises CanAddMessageToPatientRecord without changing any state, so bindings query it
        /// again.
        /// </summary>
        public void RefreshClinicalSystemState()
        {
            OnPropertyChanged(nameof(CanAddMessageToPatientRecord));
        }

        /// <summary>
        /// Attaches both add-note handlers before the pane is shown. Each of those handlers
        /// detaches both again.
        /// </summary>
        private async Task ExecuteShowAddNoteCommand()
        {
            AddNoteViewModel.AddNoteViewAddNote += AddNoteViewModel_AddNoteViewAddNote;
            AddNoteViewModel.AddNoteViewRequestClose += AddNoteViewModel_AddNoteViewRequestClose;

            IsEditing = true;
            IsAddingNote = true;
        }

        private void AddNoteViewModel_AddNoteViewRequestClose(object sender, EventArgs e)
        {
            AddNoteViewModel.AddNoteViewAddNote -= AddNoteViewModel_AddNoteViewAddNote;
            AddNoteViewModel.AddNoteViewRequestClose -= AddNoteViewModel_AddNoteViewRequestClose;
            IsEditing = false;
            IsAddingNote = false;
        }

        /// <summary>
        /// Detaches both handlers before the await, so another raise during the save does not run
        /// this again. A failed save is logged and shown, but the flags are still cleared and the
        /// full detail still reloaded.
        /// </summary>
        private async void AddNoteViewModel_AddNoteViewAddNote(object sender, string e)
        {
            AddNoteViewModel.AddNoteViewAddNote -= AddNoteViewModel_AddNoteViewAddNote;
            AddNoteViewModel.AddNoteViewRequestClose -= AddNoteViewModel_AddNoteViewRequestClose;
            try
            {
                await _orchestrator.AddTriageNoteAsync(ConversationId, e);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to save Admin Note with Buddy service", "Failed to save Admin Note to Buddy service");
                DialogHandler.DisplayErrorMessage(AppConstants.ApplicationName, "UnExpected error!", string.Empty, string.Empty, OwningWindow);
            }
            IsEditing = false;
            IsAddingNote = false;

            await Refresh();
        }

        /// <summary>
        /// Handlers are attached before the list is fetched. If the fetch fails they are detached
        /// again and the method returns before assign mode is entered. RefreshUsersAndTeams runs
        /// only after Items has been replaced.
        /// </summary>
        private async Task ExecuteShowAssignCommand()
        {
            AssignViewModel.AssignViewRequestClose += AssignViewModel_AssignViewRequestClose;
            AssignViewModel.AssignViewAssignTriage += AssignViewModel_AssignViewAssignTriage;
            try
            {
                AssignViewModel.Items = await _orchestrator.GetTriageUsersAndTeams(ConversationId);
            }
            catch (Exception ex)
            {
                AssignViewModel.AssignViewRequestClose -= AssignViewModel_AssignViewRequestClose;
                AssignViewModel.AssignViewAssignTriage -= AssignViewModel_AssignViewAssignTriage;
                _logger.Error(ex, ErrorText, "Failed to load triage users and teams");
                ShowError(10000, ex);
                return;
            }
            AssignViewModel.RefreshUsersAndTeams();
            IsEditing = true;
            IsAssigning = true;
        }

        /// <summary>
        /// Removes only the first existing team and the first existing user assignment before
        /// adding the new one. If the message is not blank it is also saved as a note; for example,
        /// team "Reception" with "please call" gives "Assigned to Reception: please call". A
        /// failing call stops the steps after it, but steps already done stay done.
        /// </summary>
        private async void AssignViewModel_AssignViewAssignTriage(object sender, AssignTriageRequestArgs e)
        {
            var assignee = (TriageEntity)e.Assignee;
            try
            {
                if (_triageDetailItem.Assigned?.Teams != null && _triageDetailItem.Assigned.Teams.Count() >= 1)
                {
                    await _orchestrator.RemoveTriageTeamAssignmentAsync(ConversationId, _triageDetailItem.Assigned.Teams.First().Id);
                }

                if (_triageDetailItem.Assigned?.Users != null && _triageDetailItem.Assigned.Users.Count() >= 1)
                {
                    await _orchestrator.RemoveTriageUserAssignmentAsync(ConversationId, _triageDetailItem.Assigned.Users.First().Id);
                }
                if (!string.IsNullOrWhiteSpace(e.Message))
                {
                    await _orchestrator.AddTriageNoteAsync(ConversationId, string.Format("Assigned to {0}: {1}", assignee.Name, e.Message));
                }

                if (!assignee.IsTeam)
                {
                    await _orchestrator.AssignTriageToUserAsync(ConversationId, assignee.Id, e.Message);
                }
                else
                {
                    await _orchestrator.AssignTriageToTeamAsync(ConversationId, assignee.Id, e.Message);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to assign triage with Buddy service", "Failed to assign triage to Buddy service");
                DialogHandler.DisplayErrorMessage(AppConstants.ApplicationName, "UnExpected error!", string.Empty, string.Empty, OwningWindow);
            }

            IsEditing = false;
            IsAssigning = false;
            AssignViewModel.AssignViewRequestClose -= AssignViewModel_AssignViewRequestClose;
            AssignViewModel.AssignViewAssignTriage -= AssignViewModel_AssignViewAssignTriage;
            await Refresh();
        }

        /// <summary>
        /// Clears IsAddingNote as well as the assign flags, then detaches both assign handlers; no
        /// refresh follows.
        /// </summary>
        private void AssignViewModel_AssignViewRequestClose(object sender, EventArgs e)
        {
            AssignViewModel.AssignViewRequestClose -= AssignViewModel_AssignViewRequestClose;
            AssignViewModel.AssignViewAssignTriage -= AssignViewModel_AssignViewAssignTriage;
            IsEditing = false;
            IsAddingNote = false;
            IsAssigning = false;
        }

        /// <summary>
        /// Input is disabled while the server toggles done status, then only the metadata is
        /// reloaded, so Messages stays as it was. The finally block re-enables input and publishes
        /// the status-changed event even when the toggle or reload failed.
        /// </summary>
        private async Task UpdateConversationStatusAsync()
        {
            IsInputEnabled = false;
            try
            {
                await _orchestrator.ToggleTriageDoneStatusAsync(ConversationId);
                await RefreshMetadata();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to refresh triage conversation", ErrorText);
                ShowError(10000, ex);
            }
            finally
            {
                IsInputEnabled = true;
                _eventAggregator.Publish(new ConversationStatusChangedEvent(this));
            }
        }

        private bool CanExecuteAddToMessagePatientRecordCommand(object arg) =>
            CanAddMessageToPatientRecord;

        /// <summary>
        /// Needs Awaiting status and at least one patient-authored message. Unlike
        /// IsIncludeAttachmentsVisible, it does not look at attachments.
        /// </summary>
        public bool CanAddMessageToPatientRecord =>
            ClinicalRecordStatusDetails?.Status == ClinicalRecordStatus.Awaiting
                && Messages.Any(m => m.AuthorType == MessageAuthorType.Patient);

        /// <summary>
        /// Uses the loaded detail's patient id and mobile number, so _triageDetailItem must not be
        /// null. The command's CanExecute check is what guards this.
        /// </summary>
        private async Task ExecuteShowReplyToPatientMessageAsync()
        {
            PatientReplyViewModel.PatientReplyRequestClose += PatientReplyViewModel_PatientReplyRequestClose;
            PatientReplyViewModel.PatientReplyRequestSendMessage += PatientReplyViewModel_PatientReplyRequestSendMessage;
            PatientReplyViewModel.Initialise(_triageDetailItem.Patient.PatientId, ConversationId, PatientClinicalSystemId, _triageDetailItem.Patient.MobileNumber);

            IsEditing = true;
            IsReplyingToPatient = true;
        }

        private bool CanExecuteShowReplyToPatient() =>
            !string.IsNullOrWhiteSpace(_triageDetailItem?.Patient?.MobileNumber);

        /// <summary>
        /// Fetches the full detail and reloads both the metadata and the messages. On failure the
        /// error is logged and shown, and the previously loaded state stays.
        /// </summary>
        private async Task Refresh()
        {
            try
            {
                var triageDetailItem = await _orchestrator.GetTriageConversationDetailAsync(ConversationId);
                ReloadMetaData(triageDetailItem);
                ReloadData(triageDetailItem);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ErrorText, "Failed to refresh triage");
                ShowError(10000, ex);
            }
        }

        /// <summary>
        /// Has no catch of its own, so a fetch failure reaches the caller.
        /// </summary>
        private async Task RefreshMetadata()
        {
            var triageDetailItem = await _orchestrator.GetTriageConversationDetailAsync(ConversationId);
            ReloadMetaData(triageDetailItem);
        }

        /// <summary>
        /// A null exception gives an empty detail line, and the error number is shown as text; for
        /// example, 10000 becomes "10000".
        /// </summary>
        private void ShowError(int errorNo, Exception ex)
        {
            var title = "Error";
            var message = "Sorry, something went wrong. Please report this error.";
            var detail = ex?.Message ?? string.Empty;
            DialogHandler.DisplayErrorMessage(title, message, detail, string.Empty, errorNo.ToString(), OwningWindow);
        }

        private void ShowBuddyErrorMessage(Exception ex)
        {
            const string title = "Error";
            const string message = "The buddy service has encountered an error";
            var detail = ex.Message;
            const string button = "OK";
            var errorNo = 10000;

            DialogHandler.DisplayErrorMessage(title, message, detail, button, errorNo.ToString(), OwningWindow);
        }

        private async Task ExecuteToggleDoneStatusCommandAsync()
        {
            await UpdateConversationStatusAsync();
        }

        /// <summary>
        /// The parameter must be a string, or the cast throws inside the try. The update runs on
        /// the thread pool while the calling thread blocks on Wait, and a failure there arrives
        /// wrapped in an AggregateException before being logged and shown.
        /// </summary>
        private void ExecuteUpdateFlaggedStatusCommandAsync(object state)
        {
            try
            {
                var flaggedStatus = (string)state;
                Task.Run(() => _orchestrator.UpdageTriageFlaggedStatus(ConversationId, flaggedStatus)).Wait();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ErrorText, "Failed to send to Buddy service");
                ShowError(10000, ex);
            }

            try
            {
                // Started even after a failed update, so Flagged and FlaggedText are set again
                // from freshly fetched detail.
                var refreshTask = RefreshMetadata();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ErrorText, "Failed to send to Buddy service");
                ShowError(10000, ex);
            }

        }
    }
}
