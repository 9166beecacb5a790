/*
 * Drives the patient reply screen of in-tray triage, covering patient details, SMS consent, the
 * reply text, attachments and the commands that send or cancel. The constructor wires every
 * command, subscribes to the attachment selector and to clinical-system patient events, and loads
 * appendix templates. Initialise must be called with the ids for the reply. Without a conversation
 * id it shows the patient read-only; otherwise it refreshes patient state. Later patient switches
 * in the clinical system arrive through ClinicalSystem_PatientChanged, which clears the
 * conversation and re-reads details. The visibility flags and the Attachments collection are the
 * state the view binds to.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using TordeNia.Common;
using TordeNia.DataAccess.talnoVikApi;
using TordeNia.DataAccess.Patient;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.UserConfirmation;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.Diagnostics;
using TordeNia.Widget.Manager;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.MyGPService.Repository;
using TordeNia.Widget.Patient;

namespace TordeNia.Widget.InTray.Triage
{
    public partial class PatientReplyViewModel : EditableViewModelBase, IPatientReplyViewModel
    {
        const string _newLine = "\r\n";

        readonly IPatientRepository _patientRepository;
        readonly ITordeNiaConnectRepository _connectRepository;
        readonly ISettingsProvider _settingsProvider;
        readonly ISettingsService _settingsService;
        readonly IAttachmentSelector _attachmentSelector;
        readonly IEndPoints _endPoints;
        readonly IBuddyState _buddyState;
        readonly IBuddyLogger _logger;
        readonly ITimeProvider _timeProvider;
        readonly IUserConfirmationProvider _userConfirmationProvider;
        MessageAppendixTemplates _messageAppendixTemplates;
        bool _isDisabled;
        bool _isPatientAllowedToReply;
        string _patientReplyText;
        string _inputStatus;
        bool _hasInputError;
        bool _useFullMessageValidation;
        string _workFolder;
        /// <summary>
        /// Nullable so that "not yet known" differs from a stored answer; Initialise resets it to
        /// null for each new patient.
        /// </summary>
        ClinicalSystemConsent? _smsConsent;
        string _smsConsentText;
        string _smsConsentExplanation;
        string _patientPhone;
        readonly IPatientDetailsSource _patientDetailsSource;
        readonly IInTrayOrchestrator _orchestrator;
        bool _noClinicalSystemFound;
        bool _messageInputVisible;
        bool _readyToSendVisible;
        bool _smsConsentVisible;
        bool _saveAttachmentsVisible;
        bool _progressVisible;
        bool _multipleEmisInstancesFound;
        readonly IDispatchProvider _dispatchProvider;
        readonly IEventAggregator _eventAggregator;

        public event EventHandler PatientReplyRequestSendMessage;
        public event EventHandler PatientReplyRequestClose;

        /// <summary>
        /// Source for all the attachment counts and flags below; they are computed on each read
        /// rather than cached.
        /// </summary>
        public ObservableCollection<IAttachment> Attachments { get; set; } = new ObservableCollection<IAttachment>();

        public PatientReplyViewModel(Func<IAttachmentSelector> attachmentSelectorFactory,
                                     InTrayOrchestrator orchestrator, IPatientRepository patientRepository,
                                     IPatientDetailsSource patientDetailsSource,
                                     ITordeNiaConnectRepository connectRepository, IBuddyState buddyState,
                                     IEndPoints endPoints,
                                     IBuddyLoggerFactory loggerFactory,
                                     ISettingsProvider settingsProvider,
                                     ISettingsService settingsService, IDispatchProvider dispatchProvider,
                                     ITimeProvider timeProvider,
                                     IEventAggregator eventAggregator,
                                     IUserConfirmationProvider userConfirmationProvider,
                                     IDirectoryLocationProvider directoryLocationProvider)
        {
            _logger = loggerFactory.GetLoggerFor<PatientReplyViewModel>();

            _buddyState = buddyState;
            _endPoints = endPoints;
            _connectRepository = connectRepository;
            _settingsProvider = settingsProvider;
            _settingsService = settingsService;
            _timeProvider = timeProvider;
            _patientRepository = patientRepository;
            _orchestrator = orchestrator;
            _eventAggregator = eventAggregator;
            _userConfirmationProvider = userConfirmationProvider;

            // The factory is called once, so this view model keeps a single selector for its
            // lifetime and subscribes to its three events immediately after.
            _attachmentSelector = attachmentSelectorFactory();

            _attachmentSelector.AttachmentChanged += AttachmentUploadViewModel_AttachmentChanged;
            _attachmentSelector.NHSAdviceAttachmentChanged += AttachmentUploadViewModel_NHSAdviceAttachmentChanged;
            _attachmentSelector.AttachmentWindowClosed += AttachmentSelector_AttachmentWindowClosed;

            _patientDetailsSource = patientDetailsSource;
            _dispatchProvider = dispatchProvider;
            // The two send commands get can-execute predicates, so their buttons enable only when
            // those checks pass; the RelayCommands below are created without a predicate.
            ConfirmSendCommand = new CommandHandler(InvokeConfirmSend, CanExecuteConfirmSend);

            SendPatientReplyCommand = new CommandHandler(InvokeSendPatientReply, CanExecuteSendPatientReply);

            ConfirmChangePatientSmsCommand = new RelayCommand(ExecuteConfirmChangePatientSmsAsync);
            AttachFileFromDesktopCommand = new RelayCommand(ExecuteAttachFileFromDesktop);
            AttachFileFromClinicalSystemCommand = new RelayCommand(ExecuteAttachFileFromClinicalSystem);
            AttachLinkFromNHSCommand = new RelayCommand(ExecuteAttachLinkFromNHS);
            DeleteAttachmentCommand = new RelayCommand(ExecuteDeleteAttachment);
            PreviewAttachmentCommand = new RelayCommand(ExecutePreviewAttachment);
            SaveAttachmentsToPatientRecordCommand = new RelayCommand(ExecuteSaveAttachmentsToPatientRecord);
            ShowDiagnosticsCommand = new RelayCommand(ExecuteShowDiagnostics);
            CancelEditCommand = new RelayCommand(ExecuteCancelEdit);

            CancelSaveAttachmentsCommand = new RelayCommand(ExecuteCancelSaveAttachments);

            // Following these events lets the view track whichever patient the clinical system
            // currently has open, not only the one passed to Initialise.
            _buddyState.ClinicalSystem.PatientChanged += ClinicalSystem_PatientChanged;
            _buddyState.ClinicalSystem.PatientRefreshed += ClinicalSystem_PatientRefreshed;

            // AppendixTemplates is set up before LoadAppendixTemplates is called as the last step
            // of construction.
            _workFolder = directoryLocationProvider.WorkFolder;
            AppendixTemplates = new ObservableCollection<RichText>();

            LoadAppendixTemplates();
        }

        public ICommand AttachFileFromClinicalSystemCommand { get; }

        public ICommand AttachFileFromDesktopCommand { get; }

        public ICommand AttachLinkFromNHSCommand { get; }

        public ICommand DeleteAttachmentCommand { get; }

        public ICommand PreviewAttachmentCommand { get; }

        public ICommand SaveAttachmentsToPatientRecordCommand { get; }

        public ICommand CancelEditCommand { get; }

        public ICommand CancelSaveAttachmentsCommand { get; }

        public ICommand ConfirmSendCommand { get; }

        public ICommand SendPatientReplyCommand { get; }

        public ICommand ShowDiagnosticsCommand { get; }

        public ICommand ConfirmChangePatientSmsCommand { get; }

        public int TotalAttachmentCount => Attachments.Count();

        /// <summary>
        /// OfType also counts types derived from FileAttachment, whereas HasFileAttachments uses
        /// exact type equality, so a derived attachment counts here but does not make
        /// HasFileAttachments true.
        /// </summary>
        public int FileAttachmentCount => Attachments.OfType<FileAttachment>().Count();

        /// <summary>
        /// Fixed limit of 4 file attachments; the value is not read from settings.
        /// </summary>
        public int MaxFileAttachments => 4;

        public bool HasAttachments => Attachments.Count() > 0;

        /// <summary>
        /// Exact GetType comparison: only attachments whose runtime type is FileAttachment itself
        /// match.
        /// </summary>
        bool HasFileAttachments => Attachments.Count(s => s.GetType() == typeof(FileAttachment)) > 0;

        bool HasNHSAdvice => Attachments.Count(s => s.GetType() == typeof(NHSAdviceAttachment)) > 0;

        public bool IsDisabled => _isDisabled;

        public string ConversationId { get; set; }

        public string PatientId { get; set; }

        public string ClinicalSystemId { get; set; }

        public string PatientPhoneNumber
        {
            get => _patientPhone;
            // Unlike the flag setters below, a phone change raises a notification for every
            // property, so all bindings re-read at once.
            set
            {
                SetProperty(ref _patientPhone, value);
                NotifyAllPropertiesChanged(this);
            }
        }

        /// <summary>
        /// Each flag property below stores through SetProperty and then raises a notification for
        /// its own name.
        /// </summary>
        public bool MultipleEmisInstancesFound
        {
            get => _multipleEmisInstancesFound;
            set
            {
                SetProperty(ref _multipleEmisInstancesFound, value);
                NotifyPropertyChanged(this, nameof(MultipleEmisInstancesFound));
            }
        }

        public bool NoClinicalSystemFound
        {
            get => _noClinicalSystemFound;
            set
            {
                SetProperty(ref _noClinicalSystemFound, value);
                NotifyPropertyChanged(this, nameof(NoClinicalSystemFound));
            }
        }

        public bool MessageInputVisible
        {
            get => _messageInputVisible;
            set
            {
                SetProperty(ref _messageInputVisible, value);
                NotifyPropertyChanged(this, nameof(MessageInputVisible));
            }
        }

        public bool SmsConsentVisible
        {
            get => _smsConsentVisible;
            set
            {
                SetProperty(ref _smsConsentVisible, value);
                NotifyPropertyChanged(this, nameof(SmsConsentVisible));
            }
        }

        public bool ReadyToSendVisible
        {
            get => _readyToSendVisible;
            set
            {
                SetProperty(ref _readyToSendVisible, value);
                NotifyPropertyChanged(this, nameof(ReadyToSendVisible));
            }
        }

        public bool SaveAttachmentsVisible
        {
            get => _saveAttachmentsVisible;
            set
            {
                SetProperty(ref _saveAttachmentsVisible, value);
                NotifyPropertyChanged(this, nameof(SaveAttachmentsVisible));
            }
        }

        public bool ProgressVisible
        {
            get => _progressVisible;
            set
            {
                SetProperty(ref _progressVisible, value);
                NotifyPropertyChanged(this, nameof(ProgressVisible));
            }
        }

        public bool IsRefreshing { get; set; }

        protected bool CanAutoRefresh { get; set; }

        /// <summary>
        /// Read straight from the shared buddy state; nothing here raises a change notification
        /// when that value changes.
        /// </summary>
        public bool HasPatientRefreshError => _buddyState.HasPatientRefreshError;

        /// <summary>
        /// async void, so callers cannot await it or see its failures; errors from
        /// RefreshPatientState are caught and logged below instead.
        /// </summary>
        public async void Initialise(string patientId, string triageId, string clinicalSystemId, string mobileNumber)
        {
            PatientId = patientId;
            ConversationId = triageId;
            ClinicalSystemId = clinicalSystemId;

            // Details of the patient already open in the clinical system are applied first, before
            // the triage or no-triage branch is chosen.
            var monitor = _buddyState.CurrentPatient;
            if (monitor != null)
            {
                InitialisePatientDetails(monitor);
            }

            _smsConsent = null;

            NoClinicalSystemFound = false;
            // A null conversation id means there is no triage request to answer, so the view shows
            // the patient read-only with an empty reply.
            if (ConversationId == null)
            {
                // Written to the field directly, bypassing the PatientPhoneNumber setter, so no
                // change notification is raised for it here.
                _patientPhone = mobileNumber;
                
                _logger.Info("Showing the patient without a triage request");
                UpdatePatientDetalis();

                PatientReplyText = "";
                PresentReadOnlyViewState();

                // Both branches return, so the closing log line is reached only when a
                // conversation id was given.
                if (ClinicalSystemId == null)
                {
                    NoClinicalSystemFound = true;
                    _logger.Debug("No patient match found in the clinical system");
                    return;
                }
                return;
            }

            // A failed refresh is logged and swallowed; execution still reaches the log line
            // below.
            try
            {
                await RefreshPatientState();
            }
            catch (Exception ex)
            {
                LogException(ex, nameof(RefreshPatientState));
            }

            _logger.Info($"Presenting the reply to triage request {ConversationId} of patient {PatientId}");
        }

        void ExecuteShowDiagnostics(object args)
        {
            _eventAggregator.Publish(new ShowDiagnosticsEvent(this));
        }

        async void ClinicalSystem_PatientChanged(object sender, PatientUpdate patientUpdate)
        {
            // string.Equals also treats two nulls as equal, so an update for the system id already
            // shown, such as "A" while ClinicalSystemId is "A", is ignored, as is a null update.
            if (patientUpdate == null || string.Equals(patientUpdate.ClinicalSystemId, ClinicalSystemId))
            {
                return;
            }

            _logger.Info("The clinical system's patient changed");

            // An update without a patient id falls back to the buddy state's current patient.
            var monitor = patientUpdate.PatientId != null ? patientUpdate : _buddyState.CurrentPatient;

            try
            {
                // After a switch there is no triage request to answer, and storing the new system
                // id makes a repeat event for the same patient hit the early return above.
                ConversationId = null;
                ClinicalSystemId = monitor.ClinicalSystemId;

                try
                {
                    await RefreshPatientDetails(monitor);
                }
                catch (Exception ex)
                {
                    LogException(ex, nameof(ClinicalSystem_PatientChanged));
                    // A read failure shows its message in the progress state and returns; the
                    // finally block still notifies the patient change.
                    PresentProgressViewState(
                        $"The patient record could not be read: {ex.Message}", true, true);
                    return;
                }

                var patientReply = monitor;

                // A null number keeps the previous MobileNumber rather than clearing it, with only
                // a warning logged.
                if (patientReply.MobileNumber != null)
                    MobileNumber = patientReply.MobileNumber;
                else
                {
                    _logger.Warn("The patient's mobile number could not be read");
                }

                _logger.Info("Showing the patient without a triage request");
                UpdatePatientDetalis();

                // Same read-only presentation as the no-triage path in Initialise.
                PatientReplyText = "";
                PresentReadOnlyViewState();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "The clinical system's patient change could not be followed");
            }
            finally
            {
                // Runs on every path past the early return, including the failed read and any
                // exception caught just above.
                NotifyPatientChanged(monitor);
            }
        }

        public void UpdatePatientDetalis()
        {
            // A patient selected through the details source takes precedence over the clinical
            // system's current patient.
            var patientDetails = _patientDetailsSource.SelectedPatientUpdate ?? _buddyState.CurrentPatient;
            if (patientDetails != null)
            {
                PatientName = patientDetails.FullName;
                PatientDateOfBirth = patientDetails.DateOfBirth;
            }
            else
            {
                // With no patient from either source, name and date of birth both show the
                // NONE_AVAILABLE placeholder instead of keeping old values.
                PatientName = Constants.NONE_AVAILABLE;
                PatientDateOfBirth = Constants.NONE_AVAILABLE;
            }

            // Raised even when patientDetails is null, so listeners are told about the cleared
            // state too.
            NotifyPatientChanged(patientDetails);
        }

        void ClinicalSystem_PatientRefreshed(object sender, PatientUpdate patient)
        {
            // Only the full name is compared: a refresh that changes other details but keeps the
            // same name does not notify.
            if (PatientName == patient.FullName)
            {
                return;
            }
            NotifyPatientChanged(patient);
        }
    }
}
