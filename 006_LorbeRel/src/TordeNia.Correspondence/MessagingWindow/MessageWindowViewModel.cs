/*
 * Drives a messaging window that shows the selected patient's contact and consent details,
 * collects message text and an optional attachment, checks them, and sends the message. The
 * constructor wires commands and subscribes to buddy-state events, then loads details; Dispose
 * must later detach those handlers. Sending runs ExecuteSendMessageCommand → IsOkToSendMessage
 * (optional ProceedWindow) → SendMessageAsync, then either offers to save the attachment to the
 * patient record or shows a sent dialog. Shared state in _recipient and _attachmentInfo feeds both
 * the confirmation and the send. The _isInitialized and _isRefreshWindow flags control when text
 * changes count as a draft or trigger validation.
 */
using lorbeRel.ApplicationSettings;
using TordeNia.ApplicationSettings;
using TordeNia.Common;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Commands.Analytics;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess.FileSystem;
using TordeNia.Widget.DataAccess.MessageTemplates;
using TordeNia.Widget.DataAccess.Messaging;
using TordeNia.Widget.Diagnostics;
using TordeNia.Widget.Helpers;
using TordeNia.Widget.MessageDialogs;
using TordeNia.Widget.MessageTemplates;
using TordeNia.Widget.NoPatientWindow;
using TordeNia.Widget.Patient;
using TordeNia.Widget.TargetSystems;
using TordeNia.Widget.Validators;
using lorbeRel.MessagingWindow;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Linq.Expressions;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Logging;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Extensions;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.Logging;
using TordeNia.Widget.MessagingWindow.PatientSelector;
using TordeNia.Widget.Models;

namespace TordeNia.Widget.MessagingWindow
{
    public partial class MessageWindowViewModel : ViewModelBase, IMessageWindowViewModel, INoPatientViewModel, IDisposable
    {
        /// <summary>
        /// Separate from the IsValid property that enables sending. GetV2PatientDetails clears it
        /// when the patient fetch fails before a window is attached, so the OwningWindow setter can
        /// close the window as soon as one arrives.
        /// </summary>
        private bool _isValid;
        /// <summary>
        /// Error text kept from a failed patient fetch, shown later by the OwningWindow setter.
        /// </summary>
        private string _constructionMessage;

        //Other properties
        private SMSSettings _smsSettings;
        private string _inputStatus;
        private bool _hasInputError;
        private bool _isProceedWindowVisible;
        private bool _isPatientChangedAlertVisibile;
        /// <summary>
        /// Set through UpdateIsDraft once the text or attachment changes; cleared by
        /// SyncPatientDetails and at the start of a send.
        /// </summary>
        private bool _isDraftStarted;
        /// <summary>
        /// True only while ExecuteRefreshWindow clears the text, so the MessageText setter skips
        /// validation and command invalidation.
        /// </summary>
        private bool _isRefreshWindow;
        private bool _isPatientOutOfSync;
        /// <summary>
        /// Set last in the constructor, so property changes made by RefreshDetails during
        /// construction do not mark a draft.
        /// </summary>
        private bool _isInitialized;
        private bool _isPatientSelected;

        private readonly IMessagingRepository _messagingRepository;
        private readonly IFileSystemRepository _fileSystemRepository;
        private readonly IClinicalSystemAdapter _clinicalSystem;
        private readonly IBuddyState _buddyState;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IDispatchProvider _dispatchProvider;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Patient the message targets: used to match PatientRefreshed events, build the proceed
        /// info and save attachments. GetProceedInfo reads its members directly, so it must be set
        /// before a send is attempted.
        /// </summary>
        private PatientUpdate _recipient;
        /// <summary>
        /// Serialises handling of PatientChanged events, which can arrive off the UI thread.
        /// </summary>
        private readonly object _refreshLock;
        /// <summary>
        /// Null means no attachment. AttachmentFileName, AttachmentSize and HasAttachment are all
        /// derived from it.
        /// </summary>
        private FileInfo _attachmentInfo;
        private string _patientName;
        private string _mobilePhoneNumber;
        private string _patientNhsNumber;
        private string _myGPNumber;
        /// <summary>
        /// Upper bound on MessageText length in IsMessageValid, and the dividend used to derive
        /// MaxSmsPages.
        /// </summary>
        private int _messageSizeLimit;
        private int _maxSmsPages;
        private int _smsPageSize;
        private string _practiceNameCode;
        private bool? _smsConsent;
        private string _smsConsentText;
        private string _messageTextIndicator;
        private string _progressMessage;
        private string _informationMessage;
        private string _windowTitle;
        private bool _isPatientAllowedToReply;
        private bool _isInputValid;
        private string _messageText;
        private bool _isPatientChangeBlocked;
        /// <summary>
        /// This field and the one below are set without change notification, so the view only sees
        /// new lists when its bindings are read again.
        /// </summary>
        private List<TemplateCategory> _messageTemplateCategories;
        private List<ListTemplate> _messageTemplates;
        private string _fullText;
        private string _myGpPatientErrorMessage;
        private bool _hasMyGpPatientError;
        private bool _isRefreshing;

        public bool IsPatientSelected
        {
            get => _isPatientSelected;
            private set => SetProperty(ref _isPatientSelected, value,
                () => IsPatientSelected);
        }

        /// <summary>
        /// Read live from the buddy state. The TriedPatientRefresh handler raises its change
        /// notification.
        /// </summary>
        public bool HasPatientRefreshError => _buddyState.HasPatientRefreshError;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            // Also re-queries the refresh command, so the refresh button is disabled for as long
            // as a refresh is running.
            private set
            {
                SetProperty(ref _isRefreshing, value, () => IsRefreshing);
                RefreshPatientDetailsCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsPatientChangedAlertVisibile
        {
            get => _isPatientChangedAlertVisibile;
            set => SetProperty(ref _isPatientChangedAlertVisibile, value, 
                () => IsPatientChangedAlertVisibile);

        }
        public bool IsDraftStarted
        {
            get => _isDraftStarted;
            set => SetProperty(ref _isDraftStarted, value, 
                () => IsDraftStarted);
        }
        
        /// <summary>
        /// Copies display fields from the patient update; each property setter raises its own
        /// notification only when the value changes.
        /// </summary>
        private void PopulateDetails(PatientUpdate patient)
        {
            PatientName = patient.NicePatientName;
            MobilePhoneNumber = patient.MobileNumber;
            PatientNhsNumber = patient.NHSNumber;
        }

        /// <summary>
        /// SmsConsent is taken from the patient update, not the v2 result. The v2 result only
        /// decides whether its consent text is used, and SetConsentText then sets the final text
        /// from SmsConsent using one of two constants.
        /// </summary>
        private void PopulateV2Details(PatientUpdate patient, GetPatientV2Result v2Result)
        {
            var v2Patient = v2Result.Content;
            var hasConsent = v2Result.Content.SmsConsent();
            SmsConsent = patient.IsSmsConsentGiven;
            SmsConsentText = hasConsent ? v2Patient.SmsConsentText() : string.Empty;
            SetConsentText();
        }

        /// <summary>
        /// Maps a patient lookup status to an error message, which also drives HasMyGpPatientError.
        /// For example, 200 clears the message and returns true; 404 sets the MyGpToken message and
        /// returns false; any other status, such as 500, sets the common error and returns false.
        /// </summary>
        private bool IsMyGpGetPatientResultOk(HttpStatusCode statusCode)
        {
            switch (statusCode)
            {
                case HttpStatusCode.OK:
                    MyGpPatientErrorMessage = string.Empty;
                    return true;
                case HttpStatusCode.NotFound:
                    MyGpPatientErrorMessage = Constants.MyGpErrors.MyGpToken;
                    return false;
                default:
                    MyGpPatientErrorMessage = Constants.MyGpErrors.CommonError;
                    return false;
            }
        }
        
        /// <summary>
        /// The blocking refresh runs on the thread pool, with true and the current stack trace text
        /// passed through. After the await, the code continues on the caller's context to re-sync
        /// the bound properties. IsRefreshing brackets the whole operation, keeping the refresh
        /// command disabled.
        /// </summary>
        private async Task RefreshPatientAsync()
        {
            IsRefreshing = true;
            await Task.Run(() => _buddyState.RequestPatientRefresh(true, new StackTrace().ToString()));
            SyncPatientDetails();
            IsRefreshing = false;
        }

        /// <summary>
        /// Re-reads details first and only then hides the patient-changed alert, so the banner
        /// disappears once the shown details match the current patient. Draft state is reset
        /// because the form now describes a freshly loaded patient.
        /// </summary>
        private void SyncPatientDetails()
        {
            RefreshDetails();
            IsDraftStarted = false;
            IsPatientChangedAlertVisibile = false;
            _isPatientOutOfSync = false;
        }

        private void CleanUpWorkingFilesFiles()
        {
        }

        private void ExecuteUploadAttachmentFromFileSystemCommand()
        {
            // A null result means the user cancelled the dialog. An oversized file is rejected
            // with a dialog and the existing attachment is kept.
            FileInfo attachmentInfo = _fileSystemRepository.OpenFileLoadDialog();
            if (attachmentInfo == null)
                return;

            if (IsAttachmentOk(attachmentInfo))
            {
                UpdateAttachmentInfo(attachmentInfo);
            }
        }

        /// <summary>
        /// Passing null clears the attachment. A draft is marked only when the new info has a file
        /// name. All three derived properties are notified because they read _attachmentInfo
        /// directly.
        /// </summary>
        public void UpdateAttachmentInfo(FileInfo info)
        {
            _attachmentInfo = info;
            if (AttachmentFileName != string.Empty)
                UpdateIsDraft();

            OnPropertyChanged(() => AttachmentFileName);
            OnPropertyChanged(() => AttachmentSize);
            OnPropertyChanged(() => HasAttachment);
        }

        public string HelpUrl => _settingsProvider.GetHelpUrl();

        private bool IsAttachmentOk(FileInfo attachmentInfo)
        {
            // The limit is inclusive: a file exactly at the configured size is accepted.
            if (attachmentInfo.Length <= _settingsProvider.GetAttachmentFileSizeLimit())
                return true;

            BuddyErrorMessage error = ErrorHelper.GetError(1074);
            string title = error.Title;
            // The error template is filled with the file's name, and support text with the
            // configured support email.
            string message = string.Format(error.Message, attachmentInfo.Name);
            string rawMessage = string.Empty;
            string supportInfo = string.Format(SupportInfo.Emailing, _settingsProvider.GetSupportEmail());
            int code = error.ErrorNumber;
            new InformationDialog(title, message, rawMessage, supportInfo, code.ToString(), OwningWindow);

            return false;
        }

        /// <summary>
        /// Async void because it is a command handler, so every failure must be caught here;
        /// nothing can observe an exception after the first await.
        /// </summary>
        private async void ExecuteSendMessageCommand()
        {
            // Set before the confirmation check so the view can react while ProceedWindow is open;
            // it is reset if the user declines.
            IsProceedWindowVisible = true;
            if (!IsOkToSendMessage())
            {
                IsProceedWindowVisible = false;
                return;
            }

            // Cleared before sending, so the draft flag stays cleared even when the send fails.
            IsDraftStarted = false;
            try
            {
                await ProcessMessageAsync();
            }
            catch (SendMessageException ex)
            {
                new InformationDialog(Constants.MessageConstants.MESSAGE_DIALOG_TITLE, ex.Message,
                    ex.InnerException?.Message ?? string.Empty, "", "863",
                    OwningWindow);
            }
            catch (Exception exception)
            {
                var error = ErrorHelper.GetError(858);
                var title = Constants.MessageConstants.MESSAGE_DIALOG_TITLE;
                var message = error.Message;
                var rawMessage = exception.Message;
                var supportInfo = "";
                var code = error.ErrorNumber;
                new InformationDialog(title, message, rawMessage, supportInfo, code.ToString(),
                    OwningWindow);
            }
            finally
            {
                // Raised after every attempted send, whether it succeeded or failed. It is not
                // raised when the user declines at the confirmation step, because that path
                // returns before the try.
                MessageSent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Send errors propagate out before either dialog. With an attachment, the save-to-record
        /// prompt replaces the plain sent confirmation.
        /// </summary>
        private async Task ProcessMessageAsync()
        {
            await SendMessageAsync();

            if (HasAttachment)
                ProcessAttachment();
            else
            {
                var window = new MessageSentDialog();
                window.Owner = OwningWindow;
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Saves only when the user confirms; a closed or cancelled dialog (null or false) skips
        /// the upload. The save runs synchronously.
        /// </summary>
        private void ProcessAttachment()
        {
            var window = new AddAttachmentToPatientRecordDialog();
            window.Owner = OwningWindow;

            var result = window.ShowDialog();
            if (result.GetValueOrDefault())
            {
                var waitWindow = ShowWaitWindow("Uploading attachment...");

                try
                {
                    var targetResponse =
                        _clinicalSystem.SaveAttachmentToClinicalSystem(_attachmentInfo.FullName, _recipient);
                }
                finally
                {
                    // Closed in finally, so the wait window goes away even if saving throws.
                    _dispatchProvider.Invoke(() => waitWindow.Close());
                }
            }
        }

        /// <summary>
        /// The attachment is passed as _attachmentInfo, which is null when nothing is attached. The
        /// wait window is closed in finally, then any exception continues to
        /// ExecuteSendMessageCommand.
        /// </summary>
        private async Task SendMessageAsync()
        {
            var waitWindow = ShowWaitWindow("Sending message...");

            try
            {
                await _messagingRepository.SendMessageAsync(MyGPNumber, MessageText,
                    IsPatientAllowedToReply, _attachmentInfo);
            }
            finally
            {
                _dispatchProvider.Invoke(() => waitWindow.Close());
            }
        }

        /// <summary>
        /// Shown modelessly so the calling code keeps running. Returns null when the view model has
        /// no owning window.
        /// </summary>
        private WaitWindow ShowWaitWindow(string message)
        {
            if (OwningWindow != null)
            {
                var waitWindow = new WaitWindow(message);
                waitWindow.Owner = OwningWindow;
                waitWindow.Show();
                return waitWindow;
            }

            return null;
        }

        /// <summary>
        /// Detaches the three handlers added in the constructor. Without this, the buddy state
        /// keeps referencing the view model and keeps invoking it after the window closes.
        /// </summary>
        public void Dispose()
        {
            _buddyState.ClinicalSystem.PatientChanged -= ClinicalSystemPatientChanged;
            _buddyState.ClinicalSystem.PatientRefreshed -= ClinicalSystem_PatientRefreshed;
            _buddyState.TriedPatientRefresh -= BuddyState_TriedPatientRefresh;
        }
        /// <summary>
        /// Handlers are attached before RefreshDetails runs, and _isInitialized is set only after
        /// it, so the initial load never counts as a draft. _clinicalSystem is captured once from
        /// the buddy state.
        /// </summary>
        public MessageWindowViewModel(IMessagingRepository messagingRepository, IFileSystemRepository fileSystemRepository, IBuddyState buddyState,
            ISettingsProvider settingsProvider, IDispatchProvider dispatchProvider, IEventAggregator eventAggregator)
        {
            _isValid = true;
            _constructionMessage = string.Empty;
            _refreshLock = new object();

            _messagingRepository = messagingRepository;
            _fileSystemRepository = fileSystemRepository;
            _clinicalSystem = buddyState.ClinicalSystem;
            _buddyState = buddyState;
            _settingsProvider = settingsProvider;
            _dispatchProvider = dispatchProvider;
            _eventAggregator = eventAggregator;
            IsValid = true;

            SendMessageCommand =
                new CommandHandler(ExecuteSendMessageCommand, CanExecuteSendMessageCommand);

            AttachFileFromDesktopCommand = new CommandHandler(ExecuteUploadAttachmentFromFileSystemCommand,() => true);
            RemoveAttachmentCommand =
                new CommandHandler(ExecuteRemoveAttachmentCommand, () => true);

            // The async lambda lets the command await the refresh; CanExecuteRefreshPatientDetails
            // blocks re-entry while IsRefreshing is true.
            RefreshPatientDetailsCommand = new RelayCommand(async _ => await ExecuteRefreshPatientDetailsAsync(), CanExecuteRefreshPatientDetails);
            RefreshWindowCommand = new RelayCommand(ExecuteRefreshWindow, CanExecuteRefreshWindowDetails);

            ShowDiagnosticsCommand = new RelayCommand(ExecuteShowDiagnostics);

            _buddyState.ClinicalSystem.PatientChanged += ClinicalSystemPatientChanged;
            _buddyState.ClinicalSystem.PatientRefreshed += ClinicalSystem_PatientRefreshed;
            _buddyState.TriedPatientRefresh += BuddyState_TriedPatientRefresh;
            RefreshDetails();
            _isInitialized = true;
        }

        /// <summary>
        /// Does not reload details; it only raises the alert, leaving the form unchanged until the
        /// user refreshes. The flag is set through the dispatcher because the event may come from
        /// another thread.
        /// </summary>
        private void ClinicalSystemPatientChanged(object sender, PatientUpdate patientUpdate)
        {
            lock (_refreshLock)
            {
                _dispatchProvider.Invoke(() =>
                {
                    IsPatientChangedAlertVisibile = true;
                });
            }
        }

        private void ClinicalSystem_PatientRefreshed(object sender, PatientUpdate patient)
        {
            // Ignores refreshes for any patient other than the current recipient, matched by
            // PatientId.
            if (_recipient == null || _recipient.PatientId != patient.PatientId)
                return;

            // Only the consent fields are updated from a matching refresh; name, number and other
            // details stay as they were.
            SmsConsent = patient.IsSmsConsentGiven;
            SetConsentText();
        }

        private void BuddyState_TriedPatientRefresh(object sender, EventArgs e)
        {
            OnPropertyChanged(()=>HasPatientRefreshError);
        }

        /// <summary>
        /// Normally driven by the MyGpPatientErrorMessage setter rather than set directly.
        /// </summary>
        public bool HasMyGpPatientError
        {
            get => _hasMyGpPatientError;
            set
            {
                if (_hasMyGpPatientError == value)
                {
                    return;
                }

                _hasMyGpPatientError = value;
                OnPropertyChanged(() => HasMyGpPatientError);
            }
        }

        public string MyGpPatientErrorMessage
        {
            get => _myGpPatientErrorMessage;
            set
            {
                if (Equals(_myGpPatientErrorMessage, value))
                {
                    return;
                }
                _myGpPatientErrorMessage = value;
                
                // A null or empty message clears the error flag; for example, the OK status sets
                // an empty message, giving false.
                HasMyGpPatientError = !string.IsNullOrEmpty(value);
                OnPropertyChanged(() => MyGpPatientErrorMessage);
            }
        }

        /// <summary>
        /// true uses the consent constant, false uses the no-consent constant, and null (consent
        /// unknown) clears the text.
        /// </summary>
        private void SetConsentText()
        {
            SmsConsentText = SmsConsent.HasValue
                ? (SmsConsent.Value
                    ? Constants.MessageConstants.SMS_Consent
                    : Constants.MessageConstants.NO_SMS_CONSENT)
                : null;
        }

        /// <summary>
        /// Returns null on failure. With a window attached, it shows the error and closes that
        /// window. Without one, the error is recorded so the OwningWindow setter closes the window
        /// when it is assigned. Callers must handle null.
        /// </summary>
        private GetPatientV2Result GetV2PatientDetails(PatientUpdate u)
        {
            try
            {
                return _messagingRepository.GetPatientV2(_buddyState.TargetCommonId, u.PatientId);
            }
            catch (Exception ex)
            {
                if (OwningWindow != null)
                {
                    CloseOwnerOnError(ex.Message, OwningWindow);
                    return null;
                }
                _isValid = false;
                _constructionMessage = ex.Message;
                return null;
            }
        }

        public IClinicalSystemAdapter TargetApplication => _buddyState.ClinicalSystem;
        public string PatientName
        {
            get => _patientName;
            set
            {
                if (Equals(_patientName, value))
                {
                    return;
                }
                _patientName = value;
                OnPropertyChanged(() => PatientName);
            }
        }

        public string MobilePhoneNumber
        {
            get => _mobilePhoneNumber;
            private set => SetProperty(ref _mobilePhoneNumber, value,
                () => MobilePhoneNumber);
        }

        public string PatientNhsNumber
        {
            get => _patientNhsNumber;
            set
            {
                if (Equals(_patientNhsNumber, value) == false)
                {
                    _patientNhsNumber = value;
                    OnPropertyChanged(() => PatientNhsNumber);
                }
            }
        }

        public string MyGPNumber
        {
            get => _myGPNumber;
            set
            {
                if (Equals(_myGPNumber, value))
                {
                    return;
                }
                _myGPNumber = value;
                OnPropertyChanged(() => MyGPNumber);
            }
        }

        public int MessageSizeLimit
        {
            get { return _messageSizeLimit; }
            set
            {
                if (_messageSizeLimit != value)
                {
                    _messageSizeLimit = value;
                    OnPropertyChanged(() => MessageSizeLimit);
                }
            }
        }

        public int MaxSmsPages
        {
            get { return _maxSmsPages; }
            set
            {
                if (_maxSmsPages == value)
                {
                    return;
                }

                _maxSmsPages = value;
                OnPropertyChanged(() => MaxSmsPages);
            }
        }

        public int SmsPageSize
        {
            get { return _smsPageSize; }
            set
            {
                if (_smsPageSize != value)
                {
                    _smsPageSize = value;
                    OnPropertyChanged(() => SmsPageSize);
                }
            }
        }

        /// <summary>
        /// Practice Name and Practive Code
        /// </summary>
        public string PracticeNameCode
        {
            get => _practiceNameCode;
            set
            {
                if (Equals(_practiceNameCode, value) == false)
                {
                    _practiceNameCode = value;
                    OnPropertyChanged(() => PracticeNameCode);
                }
            }
        }

        public bool? SmsConsent
        {
            get => _smsConsent;
            set
            {
                if (_smsConsent == value)
                {
                    return;
                }

                _smsConsent = value;
                OnPropertyChanged(() => SmsConsent);
            }
        }

        public string SmsConsentText
        {
            get => _smsConsentText;
            set
            {
                if (Equals(_smsConsentText, value))
                {
                    return;
                }
                _smsConsentText = value;
                OnPropertyChanged(() => SmsConsentText);
            }
        }

        public string MessageTextIndicator
        {
            get { return _messageTextIndicator; }
            set
            {
                if (Equals(_messageTextIndicator, value) == false)
                {
                    _messageTextIndicator = value;
                    OnPropertyChanged(() => MessageTextIndicator);
                }
            }
        }

        /// <summary>
        /// A change marks a draft. Outside a window refresh, it also recomputes IsValid and
        /// re-queries commands before notifying the view.
        /// </summary>
        public string MessageText
        {
            get => _messageText;
            set
            {
                if (Equals(_messageText, value))
                {
                    return;
                }

                _messageText = value;
                UpdateIsDraft();
                if (_isRefreshWindow == false)
                {
                    UpdateIsValid();
                    InvalidateCommands();
                }

                OnPropertyChanged(() => MessageText);
            }
        }

        /// <summary>
        /// After notifying, it reruns PreSendValidator, which updates IsInputValid and InputStatus.
        /// IsMessageValid also needs FullText to be non-empty.
        /// </summary>
        public string FullText
        {
            get { return _fullText; }
            set
            {
                if (Equals(_fullText, value))
                {
                    return;
                }

                _fullText = value;
                OnPropertyChanged(() => FullText);
                ValidateInput();
            }
        }

        /// <summary>
        /// Empty rather than null when there is no attachment; HasAttachment relies on this.
        /// </summary>
        public string AttachmentFileName => _attachmentInfo?.Name ?? string.Empty;

        /// <summary>
        /// Null when there is no attachment; otherwise the length is converted to a readable size.
        /// </summary>
        public string AttachmentSize => _attachmentInfo == null ? null : _attachmentInfo.Length.ToFriendlyName(string.Empty);

        public List<TemplateCategory> MessageTemplateCategories
        {
            get { return _messageTemplateCategories; }
            set
            {
                  _messageTemplateCategories = value;
            }
        }

        public List<ListTemplate> MessageTemplates
        {
            get { return _messageTemplates; }
            set
            {
               _messageTemplates = value;
            }
        }

        public string ProgressMessage
        {
            get { return _progressMessage; }
            set
            {
                if (Equals(_progressMessage, value))
                {
                    return;
                }

                _progressMessage = value;
                OnPropertyChanged(() => ProgressMessage);
            }
        }

        public bool IsPatientAllowedToReply
        {
            get => _isPatientAllowedToReply;
            set
            {
                if (_isPatientAllowedToReply == value)
                {
                    return;
                }

                _isPatientAllowedToReply = value;
                OnPropertyChanged(() => IsPatientAllowedToReply);
                
            }
        }

        public bool IsInputValid
        {
            get => _isInputValid;
            private set
            {
                if (_isInputValid == value)
                {
                    return;
                }

                _isInputValid = value;
                OnPropertyChanged(() => IsInputValid);
            }
        }

        public bool IsPatientChangeBlocked
        {
            get => _isPatientChangeBlocked;
            private set
            {
                if (_isPatientChangeBlocked == value)
                {
                    return;
                }
                _isPatientChangeBlocked = value;
                OnPropertyChanged(() => IsPatientChangeBlocked);
            }
        }

        public bool HasAttachment => this.AttachmentFileName != string.Empty;
        

        /// <summary>
        /// Strict comparison: with a limit of 160, 159 characters pass and 160 fail. IsMessageValid
        /// uses &lt;= for the send check.
        /// </summary>
        public bool IsValidMessage(string message)
        {
            return message.Length < MessageSizeLimit ? true : false;
        }

        public bool IsValidPhoneNumber(string mobileNumber, out string updateMobileNumber)
        {
            // A valid formatted number is always 10 digits, so the length check below passes
            // whenever the format is valid. The out value is empty when the number is invalid.
            MobileNumberResult mobileResult = FormatMobileNumber(mobileNumber);
            var isValid = mobileResult.IsValid && mobileResult.MobileNumber.Length < 11 ? true : false;
            if (!mobileResult.IsValid)
            {
                isValid = false;
                updateMobileNumber = "";
            } 
            else 
            { 
                updateMobileNumber = mobileResult.MobileNumber; 
            }
            return isValid;
        }

        public string InputStatus
        {
            get => _inputStatus;
            set => SetProperty(ref _inputStatus, value, () => InputStatus);
        }

        public bool HasInputError
        {
            get => _hasInputError;
            set => SetProperty(ref _hasInputError, value, () => HasInputError);
        }

        public bool IsProceedWindowVisible 
        {
            get => _isProceedWindowVisible;
            set => SetProperty(ref _isProceedWindowVisible, value, () => IsProceedWindowVisible);
        }

        /// <summary>
        /// Called by the MessageText setter and UpdateAttachmentInfo.
        /// </summary>
        public void UpdateIsDraft()
        {
            //IsDraftStarted - its set to false when refreshing window as we can't
            //clear UI. This way we only can modify when UI is ready.
            if (_isInitialized)
            {
                IsDraftStarted = true;
            }
        }
        /// <summary>
        /// Only whitespace is removed. Three forms are accepted and reduced to a ten-digit number
        /// starting with 7. For example, "07123 456789" becomes "7123456789" after stripping the
        /// leading 0, and "447123456789" loses its 44 prefix. A "+" or "-" stays in the string and
        /// makes the match fail.
        /// </summary>
        private MobileNumberResult FormatMobileNumber(string mobileNumber)
        {
            string mobileNumberFilter = "^7[0-9]{9}$";
            string mobileNumberNationFilter = "^07[0-9]{9}$";
            string mobileNumberFullNationFilter = "^447[0-9]{9}$";

            var result = new MobileNumberResult();
            result.IsValid = false;

            string trimMobileNumber = new string((from c in mobileNumber
                where char.IsWhiteSpace(c) == false
                select c).ToArray());

            string formattedMobileNumber = trimMobileNumber;

            if (Regex.IsMatch(formattedMobileNumber, mobileNumberNationFilter) == true)
            {
                Match match = Regex.Match(formattedMobileNumber, mobileNumberNationFilter);
                if (match.Success)
                {
                    string number = match.ToString();
                    formattedMobileNumber = number.Substring(1, number.Length - 1);
                }
                else
                {
                    return result;
                }
            }
            else if (Regex.IsMatch(formattedMobileNumber, mobileNumberFullNationFilter) == true)
            {
                Match match = Regex.Match(formattedMobileNumber, mobileNumberFullNationFilter);
                if (match.Success)
                {
                    string number = match.ToString();
                    formattedMobileNumber = number.Substring(2, number.Length - 2);
                }
                else
                {
                    return result;
                }
            }
            else if (Regex.IsMatch(formattedMobileNumber, mobileNumberFilter) == true)
            {
                Match match = Regex.Match(formattedMobileNumber, mobileNumberFilter);
                if (match.Success)
                {
                    string number = match.ToString();
                    formattedMobileNumber = number;
                }
                else
                {
                    return result;
                }
            }

            // Final gate: any input that fits none of the three forms, such as "02071234567",
            // returns with IsValid false and no MobileNumber.
            if (Regex.IsMatch(formattedMobileNumber, mobileNumberFilter) == true)
            {
                result.MobileNumber = formattedMobileNumber;
                result.IsValid = true;
            }

            return result;
        }

        public string InformationMessage
        {
            get => _informationMessage;
            set
            {
                if (Equals(_informationMessage, value))
                {
                    return;
                }
                _informationMessage = value;
                OnPropertyChanged(() => InformationMessage);
            }
        }

        public string WindowTitle
        {
            get => _windowTitle;
            set
            {
                if (Equals(_windowTitle, value))
                {
                    return;
                }
                _windowTitle = value;
                OnPropertyChanged(() => WindowTitle);
            }
        }

        /// <summary>
        /// Pages are rounded up: 161 characters with a page size of 160 gives Ceiling(1.006) = 2.
        /// The format also receives the message length, the maximum length and FullText.
        /// </summary>
        public void SetIndicator(int numberOfChars, int messageLength, int maxMessageLength)
        {
            int pageCount = (int) Math.Ceiling(numberOfChars / (double) SmsPageSize);

            MessageTextIndicator = string.Format(Constants.MessageConstants.MESSAGE_LIMIT_NEW, messageLength,
                maxMessageLength, pageCount, FullText);
        }

        public ICommand SendMessageCommand { get; }
        public ICommand AttachFileFromDesktopCommand { get; }
        public ICommand RemoveAttachmentCommand { get; }
        public RelayCommand RefreshPatientDetailsCommand { get; }
        public RelayCommand RefreshWindowCommand { get; }
        public ICommand ShowDiagnosticsCommand { get; }
        /// <summary>
        /// Events for the view. MessageSent fires after any attempted send; MessageWindowRefreshed
        /// fires after a window refresh.
        /// </summary>
        public event EventHandler MessageSent;
        public event EventHandler<EventArgs> ShowProceedWindow;
        public event EventHandler<EventArgs> MessageWindowRefreshed;

        /// <summary>
        /// Must run after MessageSizeLimit is set. Both page values come from GetMaxMessagePages,
        /// and MaxSmsPages uses integer division: a limit of 480 and a value of 160 give 3. A
        /// return value of zero would throw DivideByZeroException. Validity is recomputed at the
        /// end.
        /// </summary>
        public void InitializeSmsSettings(SMSSettings smsSettings)
        {
            _smsSettings = smsSettings;
            PracticeNameCode = smsSettings.GetPracticeName();
            MaxSmsPages = MessageSizeLimit / smsSettings.GetMaxMessagePages();
            SmsPageSize = smsSettings.GetMaxMessagePages();
            UpdateIsValid();
        }

        /// <summary>
        /// UpdateAttachmentInfo(null) does not mark a draft, because the file name becomes empty.
        /// </summary>
        private void ExecuteRemoveAttachmentCommand()
        {
            CleanUpWorkingFilesFiles();
            UpdateAttachmentInfo(null);
        }

        private async Task ExecuteRefreshPatientDetailsAsync()
        {
            await RefreshPatientAsync();
        }

        private bool CanExecuteRefreshPatientDetails(object parameter) =>
                    !IsRefreshing;

        private bool CanExecuteRefreshWindowDetails(object arg) => true;

        /// <summary>
        /// MessageText is cleared before SyncPatientDetails, so the draft flag set by clearing the
        /// text is reset straight after. Attachment removal adds no draft. The refresh flag stops
        /// the cleared text from triggering validation.
        /// </summary>
        private void ExecuteRefreshWindow(object arg)
        {
            _isRefreshWindow = true;
            MessageText = string.Empty;
            SyncPatientDetails();
            if (HasAttachment)
            {
                ExecuteRemoveAttachmentCommand();
            }

             _isRefreshWindow = false;
            OnMessageWindowRefreshed();
        }

        private void OnMessageWindowRefreshed()
        {
            if (MessageWindowRefreshed != null)
                MessageWindowRefreshed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns true without a dialog when no confirmation is needed. A dialog closed without a
        /// result (null) counts as declining.
        /// </summary>
        private bool IsOkToSendMessage()
        {
            var proceedWindowViewModel = GetProceedInfo(SmsConsent == true);
            if (!proceedWindowViewModel.IsProceedWindowRequired)
            {
                return true;
            }

            var result = new ProceedWindow(proceedWindowViewModel, OwningWindow).ShowDialog();
            return result.GetValueOrDefault();
        }

        /// <summary>
        /// Called with SmsConsent == true, so unknown consent (null) is treated as not given.
        /// </summary>
        private ProceedWindowViewModel GetProceedInfo(bool isSmsConsentGiven)
        {
            var proceedInfo = new ProcessMessageRequestInfo();
            proceedInfo.PatientName = PatientName;
            proceedInfo.PatientId = _recipient.PatientId;

            proceedInfo.IsSmsConsentGiven = isSmsConsentGiven;
            proceedInfo.HasAttachment = HasAttachment;
            proceedInfo.AttachmentFileName = AttachmentFileName;
            proceedInfo.PatientNhsNumber = PatientNhsNumber;
            // Compares the recipient's NHS number with the one currently displayed, so the
            // confirmation can flag a mismatch.
            proceedInfo.IsNhsNumberMatching = _recipient.NHSNumber == PatientNhsNumber;
            proceedInfo.HasValidMobileNumber = MessagingDataContainer.IsValidMobileNumber(MobilePhoneNumber);
            proceedInfo.MobilePhoneNumber = MessagingDataContainer.ToFormattedMobileNumber(MobilePhoneNumber);
            proceedInfo.PracticeNameCode = PracticeNameCode;

            return  new ProceedWindowViewModel(proceedInfo);
        }

        private bool CanExecuteSendMessageCommand()
        {
            // Reads the IsValid property that UpdateIsValid keeps current as the text or settings
            // change.
            return IsValid;
        }

        private void UpdateIsValid()
        {
            IsValid = IsMessageValid();
        }

        /// <summary>
        /// Requires non-empty FullText and a MessageText length within the limit, with null text
        /// counted as 0. With a limit of 480, 480 characters pass and 481 fail.
        /// </summary>
        private bool IsMessageValid()
        {
            if (!string.IsNullOrEmpty(FullText))
            {
                return (MessageText?.Length ?? 0) <= MessageSizeLimit;
            }

            return false;
        }

        public override Window OwningWindow
        {
            get => base.OwningWindow;
            // If the patient fetch failed during construction, an incoming window is shown the
            // error and closed instead of being stored, and the base value is left unchanged.
            set
            {
                if (!_isValid && value != null)
                {
                    CloseOwnerOnError(_constructionMessage, value);
                    return;
                }

                base.OwningWindow = value;
            }
        }

        /// <summary>
        /// Shows the patient header and message in a dialog owned by the window, then closes that
        /// window.
        /// </summary>
        private void CloseOwnerOnError(string message, Window owner)
        {
            new InformationDialog(Constants.MessageConstants.MESSAGE_DIALOG_TITLE,
                string.Format("{0}", _buddyState.PatientHeader), message, "",
                Constants.MessageConstants.ERROR_WITH_REQUEST, owner);
            owner.Close();
        }

        private void ValidateInput()
        {
            // Uses the settings from InitializeSmsSettings; the validator's status text is shown
            // through InputStatus.
            IsInputValid = PreSendValidator.Validate(FullText, _smsSettings,
                out var status);
            InputStatus = status;
        }
        /// <summary>
        /// Closes the owning window before publishing the event, which carries this view model.
        /// </summary>
        private void ExecuteShowDiagnostics(object args)
        {
            OwningWindow.Close();
            _eventAggregator.Publish(new ShowDiagnosticsEvent(this));
        }
    }
}
