/*
 * Backs a diagnostics screen that shows the signed-in user, practice and clinical-system details,
 * and tests whether the current patient can be reached through the clinical system and the connect
 * service. RefreshViewAsync runs once from the constructor and again on each Test Connection
 * command. It clears the result fields, fills the static details from the shared buddy state, and
 * queries the clinical system off the UI thread for the patient ID and then the patient details.
 * The resulting CALL_RESULT sets the connection flags and picks the message, reading the private
 * access-denied flag and the association result that CheckPatientStatusAsync sets. The other
 * commands send a test notification, open the Windows notification settings, and upload logs.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using TordeNia.Common.GlobalConstants;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Launcher;
using TordeNia.Widget.Manager;
using TordeNia.Widget.MessageDialogs;
using TordeNia.Widget.MyGPService.Repository;
using System.Windows;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.Patient;
using TordeNia.Widget.TargetSystems;
using Unity;
using TordeNia.Common;

namespace TordeNia.Widget.Diagnostics
{
    internal class DiagnosticsViewModel: ViewModelBase, IDiagnosticsViewModel
    {
        private readonly IBuddyState _buddyState;
        private string _clinicalSystem;
        private string _clinicalSystemId;
        private string _userName;
        private string _ODSCode;
        private string _practiceName;
        private string _patientNHSNumber;
        private string _patientId;
        /// <summary>
        /// Nullable flags stay null between a reset and the end of a refresh, so the view can tell
        /// "not yet tested" from a real true or false.
        /// </summary>
        private bool? _isConnected;
        private bool? _isDisconnected;
        private bool? _isWarning;
        private bool? _isPatientAssociatedWithClinicalSystem;
        private bool? _isActivePatientChecked;
        /// <summary>
        /// Has no public property; only CheckPatientStatusAsync sets it and only GetMessage reads
        /// it, to choose between the no-patient and not-registered texts.
        /// </summary>
        private bool? _isPatientAccessDenied;
        private string _message;
        private string _helpEmailId;
        private string _clinicalSystemIdLabelText;
        private string _clinicalSystemCheckLabelText;

        private readonly IBuddyLogger _logger;
        private readonly ITokenManager _tokenManager;
        private readonly ITordeNiaConnectRepository _myGpRepository;
        private readonly IReportingService _reportingService;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Default ErrorMessage for any HTTP status that GetPatientDetailsV2Async does not map to a
        /// more specific text.
        /// </summary>
        private const string ERROR_CATCHALL_CREDENTIALS = "Sorry there has been a problem checking credentials.";
        /// <summary>
        /// Placeholder shown in place of a patient ID or NHS number that is blank or missing.
        /// </summary>
        private const string DASHSTRING = "---";


        public DiagnosticsViewModel(IBuddyState buddyState,
                                    ITokenManager tokenManager,
                                    ITordeNiaConnectRepository tordeNiaConnectRepository,
                                    ISettingsProvider settingsProvider,
                                    IBuddyLoggerFactory buddyLoggerFactory,
                                    INeedHelpViewModel needHelpViewModel,
                                    IReportingService reportingService,
                                    IEventAggregator eventAggregator)
        {
            _buddyState = buddyState;
            _tokenManager = tokenManager;
            _myGpRepository = tordeNiaConnectRepository;
            // HelpUrl is read once here; later changes to the setting do not reach this instance.
            HelpUrl = settingsProvider.BuddyHelpUrl;
            _helpEmailId = settingsProvider.DiagnosticsScreenHelpEmailId;
            _logger = buddyLoggerFactory.GetLoggerFor<DiagnosticsViewModel>();
            NeedHelpViewModel = needHelpViewModel;
            _reportingService = reportingService;
            _eventAggregator = eventAggregator;

            /* Commands */
            TestNotificationCommand = new RelayCommand(ExecuteTestNotification);
            ViewNotificationSettingsCommand = new RelayCommand(ExecuteViewNotificationSettings);
            TestConnectionCommand = new RelayCommand(ExecuteTestConnection);
            SendLogsCommand = new RelayCommand(ExecuteSendLogs);
            // Dashes are shown until the first refresh produces a real patient ID.
            PatientId = DASHSTRING;
            // The refresh is started but not awaited, so the constructor returns before the
            // patient fields and message are filled in.
            Task t = RefreshViewAsync();
        }

        
        #region Properties
        /* Non-bindable Properties */
        public bool IsDisabled => AppConstants.DiagnosticsPageEnabled == false;

        /* UI Bindable Properties */
        public string ClinicalSystem
        {
            get { return _clinicalSystem; }
            private set { SetProperty(ref _clinicalSystem, value); }
        }
        public string ClinicalSystemIdLabelText
        {
            get { return _clinicalSystemIdLabelText; }
            private set { SetProperty(ref _clinicalSystemIdLabelText, value); }
        }
        public string ClinicalSystemCheckLabelText
        {
            get { return _clinicalSystemCheckLabelText; }
            private set { SetProperty(ref _clinicalSystemCheckLabelText, value); }
        }
        public string ClinicalSystemId
        {
            get { return _clinicalSystemId; }
            private set { SetProperty(ref _clinicalSystemId, value); }
        }
        public string UserName
        {
            get { return _userName; }
            private set { SetProperty(ref _userName, value); }
        }
        public string ODSCode
        {
            get { return _ODSCode; }
            private set { SetProperty(ref _ODSCode, value); }
        }
        public string PracticeName
        {
            get { return _practiceName; }
            private set { SetProperty(ref _practiceName, value); }
        }
        public string PatientNHSNumber
        {
            get { return _patientNHSNumber; }
            private set { SetProperty(ref _patientNHSNumber, value); }
        }
        public string PatientId
        {
            get { return _patientId; }
            private set { SetProperty(ref _patientId, value); }
        }
        public bool? IsConnected
        {
            get { return _isConnected; }
            private set { SetProperty(ref _isConnected, value); }
        }
        public bool? IsDisconnected
        {
            get { return _isDisconnected; }
            set { SetProperty(ref _isDisconnected, value); }
        }
        public bool NotificationHasBeenChecked { get; set; }
        // Componenets
        public INeedHelpViewModel NeedHelpViewModel { get; }

        public bool? IsWarning
        {
            get { return _isWarning; }
            // Setting IsWarning also rewrites both connection flags from each other. Example: with
            // IsConnected null, IsDisconnected becomes true and then IsConnected becomes false, so
            // a warning always ends with the screen in the disconnected state.
            private set
            {
                IsDisconnected = IsConnected == true ? false : true;
                IsConnected = IsDisconnected == true ? false : true;
                SetProperty(ref _isWarning, value);
            }
        }
        public bool? IsPatientAssociatedWithClinicalSystem
        {
            get { return _isPatientAssociatedWithClinicalSystem; }
            private set { SetProperty(ref _isPatientAssociatedWithClinicalSystem, value); }
        }
        public bool? IsActivePatientChecked
        {
            get { return _isActivePatientChecked; }
            private set { SetProperty(ref _isActivePatientChecked, value); }
        }

        public string HelpEmailId
        {
            get { return _helpEmailId; }
            private set { SetProperty(ref _helpEmailId, value); }
        }
        public string Message
        {
            get { return _message; }
            private set { SetProperty(ref _message, value); }
        }

        public string HelpUrl { get; }

        #endregion Properties

        #region Commands
        public ICommand TestNotificationCommand { get; }
        public ICommand ViewNotificationSettingsCommand { get; }

        public ICommand TestConnectionCommand { get; }
        public ICommand SendLogsCommand { get; }
        #endregion Commands

        private async Task RefreshViewAsync()
        {
            // IsWarning is cleared first because its setter changes IsConnected and
            // IsDisconnected; the next lines in ResetAsyncFields then set those two back to null.
            ResetAsyncFields();
            ClinicalSystem = _buddyState.ClinicalSystemName;
            // Concatenating with a string gives a non-null label even when the clinical system
            // name is null.
            ClinicalSystemIdLabelText = ClinicalSystem + "";
            ClinicalSystemCheckLabelText = ClinicalSystem + "";
            ClinicalSystemId = _buddyState.ClinicalSystem.TargetSystemID.ToString();
            UserName = _buddyState.CurrentUser.FullName;
            ODSCode = _buddyState.CurrentUser.OdsCode;
            PracticeName = (_buddyState.ClinicalSystem as TargetApplicationBase)?.PracticeName;

            string patientId = null;
            // The clinical-system call runs on a thread-pool thread so the UI stays responsive;
            // the lambda writes the out value into the patientId local, which is read only after
            // the await.
            Task<TordeNia.Common.CALL_RESULT> patientIdResultTask = Task.Run(() => _buddyState.ClinicalSystem.GetTargetSystemPatientID(out patientId));
            var patientIdResult = await patientIdResultTask;

            PatientId = string.IsNullOrWhiteSpace(patientId) ? DASHSTRING : patientId;
            // The details call uses the raw patientId, which may be null or blank even though the
            // screen shows dashes.
            Task<TordeNia.Common.CALL_RESULT> patientAccessResultTask = Task.Run(() => _buddyState.ClinicalSystem.GetTargetSystemPatientDetails(patientId).callresult);
            TordeNia.Common.CALL_RESULT patientAccessDenied = await patientAccessResultTask;

            // Only SUCCESS counts as connected; every other result, WARNING included, marks the
            // screen disconnected.
            IsConnected = patientAccessDenied == TordeNia.Common.CALL_RESULT.SUCCESS;
            IsDisconnected = !IsConnected;

            // Results not listed here leave Message at the null set by ResetAsyncFields. In the
            // SUCCESS case the association check runs before GetMessage, because the message
            // depends on its outcome.
            switch (patientAccessDenied)
            {
                case TordeNia.Common.CALL_RESULT.SUCCESS:
                    // Passes the result of the patient-ID call, not the details result, so the
                    // association check depends on whether the ID lookup succeeded.
                    await CheckPatientStatusAsync(patientIdResult, patientId);
                    Message = GetMessage();
                    break;
                case TordeNia.Common.CALL_RESULT.PATIENT_NOT_FOUND:
                    Message = "";
                    break;
                case TordeNia.Common.CALL_RESULT.NO_PATIENT_SELECTED:
                    Message = "";
                    break;
                case TordeNia.Common.CALL_RESULT.WARNING:
                    Message = GetMessage();
                    break;
                case TordeNia.Common.CALL_RESULT.ACCESS_DENIED:
                case TordeNia.Common.CALL_RESULT.ERROR:
                    Message = $"{AppConstants.ApplicationName}";
                    // Set after the message because the setter forces IsConnected false and
                    // IsDisconnected true.
                    IsWarning = true;
                    break;
            }

            // Any non-success result counts as checked but not associated, so the view shows a
            // finished negative check rather than an unknown state.
            if (patientAccessDenied != TordeNia.Common.CALL_RESULT.SUCCESS)
            {
                IsActivePatientChecked = true;
                IsPatientAssociatedWithClinicalSystem = false;
            }

            // The NHS number comes from the cached current patient, not from the calls above; it
            // shows dashes when there is no current patient or its number is blank.
            PatientNHSNumber = !string.IsNullOrWhiteSpace(_buddyState.CurrentPatient?.NhsNumber)
                ? _buddyState.CurrentPatient?.NhsNumber
                : DASHSTRING;
        }
        private void ResetAsyncFields()
        {
            IsWarning = null;
            IsConnected = null;
            IsDisconnected = null;
            PatientId = null;
            PatientNHSNumber = null;
            IsActivePatientChecked = null;
            IsPatientAssociatedWithClinicalSystem = null;
            _isPatientAccessDenied = null;
            Message = null;
        }
        /// <summary>
        /// Sets the association flag only when the ID lookup returned SUCCESS or WARNING. An
        /// ACCESS_DENIED lookup sets the access-denied flag instead, and any other result marks the
        /// patient as not associated.
        /// </summary>
        private async Task CheckPatientStatusAsync(TordeNia.Common.CALL_RESULT patientresult, string patientID)
        {
            try
            {
                if (patientresult == TordeNia.Common.CALL_RESULT.SUCCESS || patientresult == TordeNia.Common.CALL_RESULT.WARNING)
                {
                    IsActivePatientChecked = true;

                    Task<GetPatientV2Result> getPatientTask =  GetPatientDetailsV2Async(patientID);
                    var patientDetails = await getPatientTask;
                    // Only HTTP 200 counts as associated; Forbidden, Conflict, Gone and the other
                    // statuses all give false.
                    IsPatientAssociatedWithClinicalSystem = patientDetails.StatusCode == System.Net.HttpStatusCode.OK;
                }
                else
                {
                    if (patientresult == TordeNia.Common.CALL_RESULT.ACCESS_DENIED)
                    {
                        _isPatientAccessDenied = true;
                    }
                    else
                    {
                        IsPatientAssociatedWithClinicalSystem = false;
                    }
                }

            }
            catch (Exception ex1)
            {
                _logger.Error(ex1, "Couldnt check if a patient is associated with clinical system");
                TordeNia.Widget.Common.Logging.TelemetryReporter.SendReport("DiagnosticsView", "Couldnt check if a patient is associated with clinical system", string.Empty, string.Empty, _logger.ClassName());
            }
        }

        /// <summary>
        /// Needs a valid logged-in token first and throws AppStrings.CheckClinicalSystem otherwise.
        /// It then sends the user's token and the patient ID to the connect service and sets a
        /// user-facing ErrorMessage on the returned object according to its HTTP status.
        /// </summary>
        public async Task<GetPatientV2Result> GetPatientDetailsV2Async(string patientId)
        {
            if (!_tokenManager.CheckLoggedInUserToken().callSuccessful)
            {
                throw new Exception(AppStrings.CheckClinicalSystem);
            }
            var response = await _myGpRepository
                .GetPatientInfoV2Async(_buddyState.CurrentUser.LoggedInToken,
                    patientId);

            // OK and Forbidden both leave an empty error text; Conflict, Gone and RequestTimeout
            // get specific texts; every other status gets the credentials catch-all.
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                    response.ErrorMessage = string.Empty;
                    break;
                case HttpStatusCode.Forbidden:
                    response.ErrorMessage = "";
                    break;
                case HttpStatusCode.Conflict:
                    response.ErrorMessage = UserfriendlyNonSuccessMessages.MultipleLinksFromClinicalSystem;
                    break;
                case HttpStatusCode.Gone:
                    response.ErrorMessage = UserfriendlyNonSuccessMessages.LinkHasBeenDeleted;
                    break;
                case HttpStatusCode.RequestTimeout:
                    response.ErrorMessage = ErrorMessages.ERROR_TIMEOUT;
                    break;
                default:
                    response.ErrorMessage = ERROR_CATCHALL_CREDENTIALS;
                    break;
            }
            return response;
        }

        /// <summary>
        /// Checks the cases in a fixed order and returns the first match. The first two branches
        /// apply only when IsWarning is exactly false, not null. Example: after a WARNING result
        /// IsConnected is false and IsWarning is null, so both are skipped and, with the
        /// access-denied flag null, the result is PatientNotRegistered.
        /// </summary>
        private string GetMessage()
        {
            if (IsDisconnected == true)
            {
                if (IsWarning == false)
                {
                    if (_isPatientAccessDenied == true)
                    {
                        return AppStrings.NoPatientSelected;
                    }
                }
            }

            if (IsConnected == false)
            {
                if (IsWarning == false)
                {
                    if (_isPatientAccessDenied == true)
                    {
                        return
                        $"{AppConstants.ApplicationName} was unable to access data in your clinical system. {AppStrings.CheckClinicalSystem}";
                    }
                }
            }

            // The success text needs the full connected state, no warning, no access denial, and a
            // confirmed association with the clinical system.
            if(IsConnected == true)
            { 
                if (IsDisconnected == false)
                {
                    if (IsWarning != true)
                    {
                        if (_isPatientAccessDenied != true && IsPatientAssociatedWithClinicalSystem == true)
                        {
                            return
                            $"{AppConstants.ApplicationName} is accessible and able to connect to your patient record. {AppStrings.TestingSuccessful}";
                        }
                    }
                }
            }

            // Reached when the ID lookup was denied but no earlier branch matched, for example a
            // SUCCESS details call with a denied ID lookup.
            if (_isPatientAccessDenied == true)
            {
                return "Currently no patient is selected.";
            }
            return AppStrings.PatientNotRegistered;
        }

        private async void ExecuteTestNotification(object obj)
        {
            try
            {
                _eventAggregator.Publish(new UserNotificationEvent(this, "FISTP-18216 test Notification"));
                // The flag is set before raising CanExecuteChanged so bindings that re-query the
                // settings command see the updated value.
                NotificationHasBeenChecked = true;
                (ViewNotificationSettingsCommand as RelayCommand).RaiseCanExecuteChanged();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "FISTP-18216 - TestNotificationCommand");
                TordeNia.Widget.Common.Logging.TelemetryReporter.SendReport("DiagnosticsView", "FISTP-18216 TestNotificationCommand error", string.Empty, string.Empty, _logger.ClassName());
            }
        } 

        private async void ExecuteViewNotificationSettings(object obj)
        {
            // Starting the ms-settings URI through the shell opens the Windows notification
            // settings page instead of running an executable.
            Process.Start("ms-settings:notifications");
        }

        private async void ExecuteTestConnection(object obj)
        {
            // Reruns the full refresh, which first clears every result field, so the screen shows
            // the untested state until the new results arrive.
            await RefreshViewAsync();
        }

        private async void ExecuteSendLogs(object obj)
        {
            try
            {
                await _reportingService.SendLogsAsync(null, ReportSeverity.Logs);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Sent logs error.", nameof(ExecuteSendLogs));
                TordeNia.Widget.Common.Logging.TelemetryReporter.SendReport("DiagnosticsView", "Sent logs error.", string.Empty, string.Empty, this.ClassName());
                // The early return means the success dialog appears only when SendLogsAsync
                // completes without throwing.
                return;
            }

            // The dialog is shown over OwningWindow and uses the success style.
            DialogHandler.DisplayInformationMessage($"{AppStrings.LogsSent}.                     {AppStrings.SupportWillBeInTouch}",
                OwningWindow,
                DisplayMessageType.Success);
        }
    }
}
