/*
 * Gathers diagnostic details about the signed-in user, the practice, the clinical system and the
 * current patient from the shared buddy state, and exposes them as bindable properties for a
 * diagnostics window. On construction, and again each time the test-connection command runs,
 * RefreshViewAsync resets the status flags, copies the state values, asks the clinical system for
 * its state and patient id, and picks a status Message. Only when the clinical system reports
 * success does it refresh tokens and query the patient repository, and the flags that query sets
 * feed GetMessage. Two more commands open a mail client addressed to the help email and open the
 * help URL.
 */
using TordeNia.Common;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Manager;
using TordeNia.Widget.MyGPService.Repository;
using TordeNia.Widget.MyGPService.Responses;
using TordeNia.Widget.talnoVikApi;
using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;

namespace TordeNia.Widget.Diagnostics
{
    internal class DiagnosticsWindowViewModel : ViewModelBase, IDiagnosticsWindowViewModel
    {
        private readonly IBuddyState _buddyState;
        private string _clinicalSystem;
        private string _clinicalSystemId;
        private string _userName;
        private string _ODSCode;
        private string _practiceName;
        private string _patientNHSNumber;
        private string _patientId;
        private bool _isConnected;
        private bool _isDisconnected;
        private bool _isWarning;
        private bool _isPatientAssociatedWithClinicalSystem;
        private bool _isActivePatientChecked;
        /// <summary>
        /// Plain field with no property, so setting it raises no change notification; only
        /// GetMessage reads it.
        /// </summary>
        private bool _isPatientAccessDenied;
        private string _message;
        private string _helpEmailId;

        private readonly IBuddyLogger _logger;
        private readonly ITokenManager _tokenManager;
        private readonly ITordeNiaConnectRepository _myGpRepository;

        /// <summary>
        /// Shown for both the invalid-credentials and the expired-credentials results.
        /// </summary>
        private const string ERROR_CATCHALL_CREDENTIALS = "Sorry there has been a problem checking credentials.";
        /// <summary>
        /// Placeholder shown when the patient id or NHS number is null or whitespace.
        /// </summary>
        private const string DASHSTRING = "---";

        public DiagnosticsWindowViewModel(
            IBuddyState buddyState, ITokenManager tokenManager,
            ITordeNiaConnectRepository tordeNiaConnectRepository, 
            ISettingsProvider settingsProvider, IBuddyLoggerFactory buddyLoggerFactory)
        {
            _buddyState = buddyState;
            _tokenManager = tokenManager;
            _myGpRepository = tordeNiaConnectRepository;
            HelpUrl = settingsProvider.GetHelpUrl();
            _helpEmailId = settingsProvider.GetHelpEmailId();
            _logger = buddyLoggerFactory.GetLoggerFor<DiagnosticsWindowViewModel>();

            // Each CanExecute method returns true, so all three commands stay enabled.
            TestConnectionCommand = new RelayCommand(ExecuteTestConnection, CanExecuteTestConnection);
            MailToCommand = new RelayCommand(ExecuteMailTo, CanExecuteMailTo);
            ClickHereForHelpCommand = new RelayCommand(ExecuteClickHereForHelp, CanExecuteClickHereForHelp);

            // Shows the placeholder until the refresh supplies a real patient id.
            ClinicalSystemId = DASHSTRING;
            // The constructor does not wait for the refresh, so the bound properties fill in
            // through change notifications as it proceeds.
            Task _ = RefreshViewAsync();
        }

        //get the details together for display
        private async Task RefreshViewAsync()
        {
            //reset what is on the screen while we get real values
            IsWarning = false;
            // Resetting first matters because CheckPatientStatusAsync sets only some flags in each
            // branch and GetMessage reads them all; without it, true values from an earlier run
            // would carry over.
            IsActivePatientChecked = false;
            IsPatientAssociatedWithClinicalSystem = false;
            _isPatientAccessDenied = false;

            UserName = _buddyState.EmailAddress;
            ClinicalSystem = _buddyState.ClinicalSystem.ToString();
            ODSCode = _buddyState.Practice.OdsCode;
            PracticeName = _buddyState.Practice.Name;

            //get the NHS number
            PatientNHSNumber = string.IsNullOrWhiteSpace(_buddyState.PatientDetails?.NHSNumber) ? DASHSTRING : _buddyState.PatientDetails?.NHSNumber;

            // The call result is kept and passed to CheckPatientStatusAsync, which decides from it
            // whether to query the patient at all; a null or whitespace id displays as "---".
            CALL_RESULT patientIdResult = _buddyState.ClinicalSystem.GetTargetSystemPatientID(out string patientId);
            ClinicalSystemId = string.IsNullOrWhiteSpace(patientId) ? DASHSTRING : patientId;

            //Is the app connected?
            CALL_RESULT connectionResult = _buddyState.ClinicalSystem.GetSystemState().GetErrorCode();
            // Only SUCCESS counts as connected; IsDisconnected is always set to the opposite
            // value.
            IsConnected = connectionResult == CALL_RESULT.SUCCESS;
            IsDisconnected = !IsConnected;

            // A result with no case here leaves Message at whatever the previous run set.
            switch (connectionResult)
            {
                case CALL_RESULT.SUCCESS:
                    // Awaited before GetMessage because the message is chosen from the flags this
                    // call sets.
                    await CheckPatientStatusAsync(patientIdResult, patientId);
                    Message = GetMessage();
                    break;
                case CALL_RESULT.CLINICAL_SYSTEM_NOT_RUNNING:
                    Message = "The clinical system is not running.";
                    break;
                case CALL_RESULT.NO_PATIENT_SELECTED:
                    Message = "No patient is selected in the clinical system.";
                    break;
                case CALL_RESULT.NOT_LOGGED_IN:
                    Message = "Please log in to the clinical system.";
                    break;
                case CALL_RESULT.FAILURE:
                    // IsConnected is false here, so GetMessage returns the 'Check in Appointment'
                    // warning.
                    Message = GetMessage();
                    break;
                case CALL_RESULT.INVALID_CREDENTIALS:
                case CALL_RESULT.CREDENTIALS_EXPIRED:
                    Message = ERROR_CATCHALL_CREDENTIALS;
                    IsWarning = true;
                    break;
            }
        }

        /// <summary>
        /// Check whether the patient row exists for the patient id we have.
        /// </summary>
        /// <param name="patientresult"></param>
        /// <param name="patientID">talnoVik / deisplay patient id</param>
        private async Task CheckPatientStatusAsync(CALL_RESULT patientresult, string patientID)
        {
            try
            {
                // INVALID_MODEL is handled like SUCCESS, so the patient is still looked up with
                // the id returned.
                if (patientresult == CALL_RESULT.SUCCESS || patientresult == CALL_RESULT.INVALID_MODEL )
                {
                    //is their patient id set against the patient class
                    IsPatientAssociatedWithClinicalSystem = true;

                    //what is their clinical system setup?
                    GetPatientV2Result result = await GetPatientDetailsV2Async(patientID);
                    // Only HTTP 200 marks the patient as active; any other status leaves the flag
                    // false.
                    IsActivePatientChecked = (result.status == HttpStatusCode.OK);
                }
                else if(patientresult == CALL_RESULT.GET_PATIENT_ACCESS_DENIED)
                {
                    // Association stays false from the reset, so GetMessage skips the first two
                    // checks and, when connected, reaches the locked-out message.
                    _isPatientAccessDenied = true;
                }
                else
                {
                    IsPatientAssociatedWithClinicalSystem = false;
                }
            }
            catch (Exception ex)
            {
                //probably this is likely to be a timeout exception
                _logger.LogError(ex);
                // Also catches the InvalidOperationException thrown when the token refresh fails;
                // flags set before the throw remain, so association true with active false gives
                // the re-transmission warning.
                _logger.LogError("Unable to retrieve clinical data using patient number from data store.", ex);                
            }           
        }

        /// <summary>
        /// Retrieve talnoVik patient information - as talnoVik will refresh the token this method should do as well
        /// refactored it out into here so we dont have to copy/paste it all over the place. 
        /// </summary>      
        /// <returns></returns>
        public async Task<GetPatientV2Result> GetPatientDetailsV2Async(string patientId)
        {
            GetPatientV2Result result = new GetPatientV2Result();

            // Tokens are refreshed before every patient query; a false result throws instead of
            // calling the repository.
            if (!await _tokenManager.RetrieveTokensAsync())//retrieve latest cookie 
                throw new InvalidOperationException("Unable to refresh tokens");
            
                // Queries with the practice id from the buddy state and the clinical system's
                // patient id.
                result = await _myGpRepository.GetPatientDetailsV2Async(_buddyState.Practice.Id, patientId); 
            
                // Translates the HTTP status into a readable message; OK copies the server's
                // responseMessage, NotFound and Forbidden share one text, and any other status
                // becomes "Unknown response". CheckPatientStatusAsync reads only the status.
                switch (result.status)
                {
                    case HttpStatusCode.OK:
                        result.message = result.responseMessage;
                        break;
                    case HttpStatusCode.Unauthorized:
                        result.message = "talnoVik credentials expired";
                        break;
                    case HttpStatusCode.BadRequest:
                        result.message = "APP ID invalid.";
                        break;
                    case HttpStatusCode.NotFound:
                        result.message = "Deactivated and appeared not to be present in the feed provided by the talnoVik App.";
                        break;
                    case HttpStatusCode.Forbidden:
                        result.message = "Deactivated and appeared not to be present in the feed provided by the talnoVik App.";
                        break;
                    default:
                        result.message = "Unknown response";
                        break;
                }
            return result;
        }

        public string ClinicalSystem
        {
            get => _clinicalSystem;
            private set => SetProperty(ref _clinicalSystem, value);
        }

        public string ClinicalSystemId
        {
            get => _clinicalSystemId;
            private set => SetProperty(ref _clinicalSystemId, value);
        }

        public string UserName
        {
            get => _userName;
            private set => SetProperty(ref _userName, value);
        }

        public string ODSCode
        {
            get => _ODSCode;
            private set => SetProperty(ref _ODSCode, value);
        }

        public string PracticeName
        {
            get => _practiceName;
            private set => SetProperty(ref _practiceName, value);
        }

        public string PatientNHSNumber
        {
            get => _patientNHSNumber;
            private set => SetProperty(ref _patientNHSNumber, value);
        }

        public string PatientId
        {
            get => _patientId;
            private set => SetProperty(ref _patientId, value);
        }

        public bool IsConnected
        {
            get => _isConnected;
            private set => SetProperty(ref _isConnected, value);
        }

        public bool IsDisconnected
        {
            get => _isDisconnected;
            // Unlike the other flags, this setter is public.
            set => SetProperty(ref _isDisconnected, value);
        }

        public bool IsWarning
        {
            get => _isWarning;
            private set
            {
                // Assigns IsVisibleProperty and IsVisibleValue with the same value before raising
                // the change for IsWarning itself.
                IsVisibleProperty = value;
                IsVisibleValue = value;
                SetProperty(ref _isWarning, value);
            }
        }

        public bool IsPatientAssociatedWithClinicalSystem
        {
            get => _isPatientAssociatedWithClinicalSystem;
            private set => SetProperty(ref _isPatientAssociatedWithClinicalSystem, value);
        }

        public bool IsActivePatientChecked
        {
            get => _isActivePatientChecked;
            private set => SetProperty(ref _isActivePatientChecked, value);
        }

       

        public string HelpEmailId
        {
            get => _helpEmailId;
            private set => SetProperty(ref _helpEmailId, value);
        }

        public string Message
        {
            get => _message;
            private set => SetProperty(ref _message, value);
        }

        public string HelpUrl { get; }

        public RelayCommand TestConnectionCommand { get; }

        public RelayCommand MailToCommand { get; }

        public RelayCommand ClickHereForHelpCommand { get; }

        private string GetMessage()
        {
            // Checks run in order and the first match wins: connected, associated and active gives
            // the all-okay message.
            if (IsConnected)
            {
                if (IsPatientAssociatedWithClinicalSystem)
                {
                    if (IsActivePatientChecked)
                    {
                        return "App status - all okay.";
                    }
                }
            }

            // Connected and associated but not active, for example after a 404 from the patient
            // query, gives the re-transmission warning.
            if (IsConnected)
            {
                if (IsPatientAssociatedWithClinicalSystem)
                {
                    if (!IsActivePatientChecked)
                    {
                        return "Warning: Unable to find the appointment in Consult.  Please request re-transmission.";
                    }
                }
            }

            // Any disconnected state reaches here, whatever the patient flags hold.
            if (!IsConnected)
            {
                return "Warning: Click on 'Check in Appointment' to enable notifications.  If the appointment is not visible in Consult, please request re-transmission.";
            }
            else if (_isPatientAccessDenied)
            {
                return "Active patient locked out of the Consult - Please try again after one hour. If the issue persists, please contact the clinic.";
            }
            else
            {
                // Connected, not associated and not access-denied, for example when the patient id
                // call returned some other failure, yields an empty message.
                return string.Empty;
            }
        }

        private bool CanExecuteTestConnection(object arg)
        {
            return true;
        }

        private async void ExecuteTestConnection(object obj)
        {
            // Runs the full refresh again, including the flag reset and a fresh token refresh and
            // patient query.
            await RefreshViewAsync();
        }

        private bool CanExecuteMailTo(object arg)
        {
            return true;
        }

        private void ExecuteMailTo(object obj)
        {
            try
            {
                // Builds a mailto URI whose subject carries the user name and ODS code inserted as
                // they are; spaces in the fixed text are written as %20.
                ProcessStartInfo mailToProcess = new ProcessStartInfo($"mailto:{HelpEmailId}?subject=talnoVik%20patient%20app%20question%20-%20{UserName}%20-%20{ODSCode}");
                // Shell execution hands the mailto URI to whatever handler the operating system
                // has registered for it.
                mailToProcess.UseShellExecute = true;

                Process process = Process.Start(mailToProcess);
            }
            catch (Exception ex)
            {
                // A failure to start, such as no registered mail handler, is logged and not passed
                // to the caller.
                _logger.LogError(ex, "Cannot find any email app to open", "DiagnosticsWindowViewModel.ExecutemailTo()");
            }
        }

        private bool CanExecuteClickHereForHelp(object arg)
        {
            return true;
        }

        private void ExecuteClickHereForHelp(object obj)
        {
            // HelpUrl was read from the settings provider once, in the constructor.
            Process.Start(HelpUrl); 
        }
        
    }
}
