/*
 * Holds the widget's shared session state: the signed-in user, the clinical system adapter, the
 * selected patient, and flags for working hours and toolbar display. Callers set the user and the
 * adapter first, then call RefreshClinicalSystemState repeatedly. Each refresh reads the adapter's
 * state and publishes an event when that state has changed. For a SUCCESS state it calls
 * RefreshPatientDetails, which fetches the patient id and details and writes them through the
 * CurrentPatient setter. That setter publishes CurrentPatientChangedEvent when the patient id
 * changes, and the CurrentUser setter publishes CurrentUserChangedEvent when the user id changes.
 */
using System;
using System.Threading;
using TordeNia.Common;
using TordeNia.Common.Patient;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.ClinicalSystems.Events;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Patient;
using TordeNia.Widget.TargetSystems;

namespace TordeNia.Widget.BuddyCommon
{
    /// <summary>
    /// Interface to get/set all information about the current running instance of the widget.
    /// </summary>
    public class BuddyState : IBuddyState, ILoggedInTokenProvider
    {
        private const int PatientNhsNumberCharactersToReveal = 3;
        private readonly ISettingsProvider _settings;
        private readonly IEventAggregator _eventAggregator;
        private readonly ITimeProvider _timeProvider;

        /// <summary>
        /// maintain a instance count so that we can
        /// detect and diagnose any errors where we have mulitple instances running.
        /// this acts like a singleton enforcer
        /// </summary>
        private static int _instanceCount = 0;


        /// <summary>
        /// Guarded by _currentUserLock, and read and written only through the CurrentUser property.
        /// </summary>
        private IBuddyUser? _currentUser;
        private readonly object _currentUserLock = new ();
        /// <summary>
        /// Id of the last patient whose details fetch was started. RefreshPatientDetails compares
        /// against it to skip an unforced refetch of the same patient. It is reset to null when a
        /// fetch is cancelled or when no patient is selected.
        /// </summary>
        private string? _currentPatientId= null;
        /// <summary>
        /// Guards only _refreshCount, both when it is checked and incremented before a refresh and
        /// when it is decremented afterwards.
        /// </summary>
        private readonly object _patientLock = new ();

        private readonly object _tokenValidToLock = new ();
        /// <summary>
        /// Number of RefreshClinicalSystemState calls in progress. It can exceed one, because a
        /// forced call skips the in-progress check.
        /// </summary>
        private int _refreshCount = 0;
        /// <summary>
        /// Last state read from the adapter; it starts at the enum's default value. Each refresh
        /// compares the new state with it to decide whether to publish a change event.
        /// </summary>
        private CALL_RESULT _clincalSystemState;
        private IBuddyLogger _logger ;

        public BuddyState(ISettingsProvider settings, IEventAggregator eventAggregator,
            ITimeProvider timeProvider, IBuddyLoggerFactory loggerFactory)
        {
            _logger = loggerFactory.GetLoggerFor<BuddyState>();
            // Prefix increment, so the first construction compares 1 with 10.
            if (++_instanceCount > 10)

            {
                _logger.Error("More than ten instances of BuddyState is detected. An exception will be thrown");
                throw new SingletonViolationException("More than one instance of BuddyState detected!");
            }

            _settings = settings;
            _eventAggregator = eventAggregator;
            _timeProvider = timeProvider;
        }
        
        /// <summary>
        /// The getter and setter take _currentUserLock, so readers on other threads never see a
        /// half-written reference.
        /// </summary>
        public IBuddyUser? CurrentUser
        {
            get
            {
                lock (_currentUserLock)
                {
                    return _currentUser;
                }
            }
            private set
            {
                // old value is either null or an IBuddy user
                IBuddyUser? old;
                lock (_currentUserLock)
                {
                    // Assigning the same object again is a no-op and publishes nothing.
                    if (ReferenceEquals(_currentUser, value))
                    {
                        return;
                    }

                    old = _currentUser;
                    _currentUser = value;
                }

                // If they are different
                if (old?.Id != value?.Id)
                {
                    _eventAggregator.Publish(
                        new CurrentUserChangedEvent(this, old, value));
                }
            }
        }

        public CALL_RESULT ClinicalSystemState => _clincalSystemState;

        /// <summary>
        /// Gets the ODS code that any HTTP requests to the Clinical System should use.  Returns empty string if not
        /// logged in.
        /// </summary>
        public string TargetOdsCode
        {
            get
            {
                var user = CurrentUser;
                return user?.OdsCode ?? string.Empty;
            }
        }


        /// <summary>
        /// Gets the currently selected patient, or null if there is no valid selected patient.
        /// </summary>
        public PatientUpdate? CurrentPatient
        {
            get
            {
                // Reads straight through to the adapter, so ClinicalSystem must be set first;
                // otherwise this throws NullReferenceException.
                return ClinicalSystem.Patient;
            }
            set
            {
                // The old id is captured before assignment. Setting a new object for the same
                // patient id updates the adapter without publishing an event. Null to null also
                // counts as the same patient.
                var isOtherPatient = !Equals(ClinicalSystem.Patient?.ClinicalSystemPatientId, value?.ClinicalSystemPatientId);
                ClinicalSystem.Patient = value;
                if (isOtherPatient)
                {
                    _eventAggregator.Publish(new CurrentPatientChangedEvent(this));
                }
            }
        }
        public GetCombinedPatientDataResult CurrentPatientDetails { get; set; }

        /// <summary>
        /// Gets a boolean indicating whether the clinical record system adapter has been loaded.
        /// </summary>
        public bool IsClinicalRecordsSystemLoaded
        {
            get { return ClinicalSystem != null ? true : false; }
        }

        /// <summary>
        /// Gets the name of the clinical system
        /// </summary>
        public string? ClinicalSystemName
        {
            get
            {
                var system = ClinicalSystem;
                if (system == null)
                {
                    return null;
                }

                return system.TargetSystem;
            }
        }

        /// <summary>
        /// Gets a boolean indicating whether the clinical system is available.
        /// </summary>
        public bool IsClinicalSystemAvailable
        {
            get
            {
                var adapter = ClinicalSystem;
                if (adapter != null)
                {
                    // Asks the adapter each time the property is read; nothing is cached.
                    var availability = adapter.GetSystemState();
                    return availability.IsAvailable;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the last patient refresh attempt resulted in an error.
        /// </summary>
        public bool HasPatientRefreshError { get; private set; }

        /// <summary>
        /// sets the current buddy user object
        /// </summary>
        /// <param name="currentUser"></param>
        public void SetCurrentUser(IBuddyUser currentUser)
        {
            CurrentUser = currentUser;
        }

        public void ClearCurrentUser()
        {
            CurrentUser = null;
        }

        /// <summary>
        /// Clears only the remembered id, not CurrentPatient. As a result, the next refresh treats
        /// whatever patient the system reports as new and fetches its details even when unforced.
        /// </summary>
        public void ClearCurrentPatient()
        {
            _currentPatientId = null;
        }

        /// <summary>
        /// sets the clinical system instance that the buddy will be using
        /// throughout the current session.
        /// </summary>
        /// <param name="clinicalSystem"></param>
        public void SetClinicalSystem(IClinicalSystemAdapter? clinicalSystem)
        {
            ClinicalSystem = clinicalSystem;
        }

        /// <summary>
        /// The outer try/catch logs any exception instead of rethrowing. A refresh that starts but
        /// fails still raises TriedPatientRefresh from the finally block. A call cancelled before
        /// the counter is incremented returns without raising it.
        /// </summary>
        public void RefreshClinicalSystemState(bool force, CancellationToken cancellationToken)
        {
            try
            {
                if (cancellationToken.IsCancellationRequested)
                    return;
                
                lock (_patientLock)
                {
                    // An unforced call returns while another refresh is running. A forced call
                    // runs alongside it and increments the counter further.
                    if (_refreshCount > 0 && force == false)
                    {
                        _logger.Info("Can't refresh, refresh in progress");
                        return;
                    }
                    
                    ++_refreshCount;

                }

                try
                {

                    // If no adapter is set, this throws NullReferenceException. The exception is
                    // logged by the outer catch after the finally block has decremented the
                    // counter and raised the event.
                    var systemState =
                        ClinicalSystem.GetSystemState().GetErrorCode();

                    var previousState = _clincalSystemState;
                    _clincalSystemState = systemState;

                    if (systemState != previousState)
                    {
                        // Published with a null argument, on any change, including the first
                        // refresh when the state moves away from the enum's default.
                        _eventAggregator.Publish(
                            new ClinicalSystemRunningStateChangedEvent(null));
                    }

                    // Maps the system state to HasPatientRefreshError. States that mean the
                    // patient can no longer be read also clear CurrentPatient. USER_NOT_LOGGED_IN
                    // alone is treated as a normal, error-free condition.
                    switch (_clincalSystemState)

                    {
                        case CALL_RESULT.SYSTEM_REPORTED_ERROR:
                            HasPatientRefreshError = true;
                            break;
                        case CALL_RESULT.USER_LOGGED_OUT:
                        case CALL_RESULT.GET_PATIENT_RUNNING_ON_MAIN_THREAD:
                        case CALL_RESULT.SYSTEM_NOT_AWAILABLE:
                            CurrentPatient = null;
                            HasPatientRefreshError = true;
                            break;
                        case CALL_RESULT.USER_NOT_LOGGED_IN:
                            HasPatientRefreshError = false;
                            break;
                        case CALL_RESULT.SUCCESS:
                            string patientId;
                            var currentPatientResult = ClinicalSystem.GetTargetSystemPatientID(out patientId);
                            // For the "been24" system the patient-id result decides whether
                            // patient details are refreshed. Other result codes from that call
                            // leave patient state and the error flag untouched.
                            if (ClinicalSystem.TargetSystem == "been24")
                            {
                                switch (currentPatientResult)
                                {
                                    case CALL_RESULT.SUCCESS:
                                    case CALL_RESULT.GET_PATIENT_NO_PATIENT_SELECTED:
                                        RefreshPatientDetails(force, cancellationToken);
                                        break;
                                    case CALL_RESULT.USER_NOT_LOGGED_IN:
                                        // This branch is reached only inside the outer SUCCESS
                                        // case, so the refresh runs. The stored state is then
                                        // overwritten with USER_NOT_LOGGED_IN without publishing
                                        // an event. The next refresh that reads SUCCESS will
                                        // therefore see a change and publish
                                        // ClinicalSystemRunningStateChangedEvent.
                                        if (_clincalSystemState != CALL_RESULT.USER_NOT_LOGGED_IN)
                                        {
                                            RefreshPatientDetails(force, cancellationToken);
                                        }

                                        _clincalSystemState = CALL_RESULT.USER_NOT_LOGGED_IN;
                                        break;
                                }
                            }
                            else
                            {
                                RefreshPatientDetails(force, cancellationToken);
                            }

                            break;
                        default:
                            HasPatientRefreshError = true;
                            break;
                    }
                }

                finally

                {
                    // Decremented under the same lock used for the check, so the counter returns
                    // to its earlier value even when the body throws.
                    lock (_patientLock)
                    {
                        _refreshCount -= 1;
                    }

                    TriedPatientRefresh?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception x)
            {
                _logger.Error(x, x.Message);
            }
        }

        public IClinicalSystemAdapter? ClinicalSystem { get; private set; }

        /// <summary>
        /// Gets the logged in user's token.  Returns empty string if no user logged in.
        /// </summary>
        public string LoggedInToken
        {
            get
            {
                var user = CurrentUser;
                return user?.LoggedInToken ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets the user ID for the logged in user.  Returns empty string if no user logged in.
        /// </summary>
        public string LoggedInUserId
        {
            get
            {
                var user = CurrentUser;
                return user?.Id ?? string.Empty;
            }
        }

        /// <summary>
        /// The lock serialises readers of this property. CurrentUser also takes its own lock inside
        /// it.
        /// </summary>
        public DateTime TokenValidTo
        {
            get
            {
                lock (_tokenValidToLock)
                {
                    var user = CurrentUser;
                    return user?.TokenValidTo ?? DateTime.MinValue;
                }
            }
        }

        public bool IsTokenOutOfDate
        {
            get
            {
                // With no user, TokenValidTo is DateTime.MinValue, so the difference is hugely
                // negative and the token counts as out of date. Example: valid to 10:30, now
                // 10:25, window 5 minutes gives 5 <= 5, which is out of date.
                var minutesTillValid = TokenValidTo - _timeProvider.Now;
                return minutesTillValid.TotalMinutes <= _settings.TokenExpiryWindowMinutes;
            }
        }

        public string ProductVersion
        {
            get
            {
                // Reports the version of the assembly that declares the runtime type of this
                // object.
                return GetType().Assembly.GetName().Version.ToString();
            }
        }
        
        public ClinicalRecordsSystemType? TargetSystemType
        {
            get
            {
                var system = ClinicalSystem;
                if (system == null)
                {
                    return null;
                }
                // A C# enum cast accepts any integer, so an id with no matching member yields an
                // unnamed enum value rather than an error.
                return (ClinicalRecordsSystemType)system.TargetSystemID;
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether the widget has been paused in the access control window
        /// </summary>
        public bool IsPaused { get; set; }

        /// <summary>
        /// Gets or sets whether the toolbar's background work is running
        /// </summary>
        public bool IsBuddyRunning { get; set; }

        /// <summary>
        /// Gets whether it is now outside the practice's working hours
        /// </summary>
        public bool IsRunningOutOfHours
        {
            get
            {
                // Only the time of day is compared, and both comparisons are strict. A time
                // exactly equal to the start or the end counts as within working hours.
                var timeOfDay = _timeProvider.Now.TimeOfDay;
                return timeOfDay < _settings.WorkingHoursStartTime || timeOfDay > _settings.WorkingHoursEndTime;
            }
        }

        /// <summary>
        /// Gets or sets whether the toolbar is pinned above the other windows
        /// </summary>
        public bool IsPinned { get; set; }

        /// <summary>
        /// Releases the clinical system adapter of the user who signed out
        /// </summary>
        public void Dispose()
        {
            (ClinicalSystem as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Raised when the buddy attempts to refetch the current patient from the clinical system
        /// </summary>
        public event EventHandler? TriedPatientRefresh;

        /// <summary>
        /// Refreshes the current patient details
        /// </summary>
        private void RefreshPatientDetails(bool shouldRefreshSame, CancellationToken cancellationToken)
        {
            // Exceptions are logged and swallowed here, so RefreshClinicalSystemState carries on
            // to its finally block as normal.
            try
            {
                // IsClinicalSystemAvailable queries the adapter's state again, in addition to the
                // read already done by the caller.
                if (!IsClinicalSystemAvailable || cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                String newPatientId ;
                var result = ClinicalSystem.GetTargetSystemPatientID(out newPatientId);

                switch (result)
                {
                    case CALL_RESULT.SUCCESS:
                        // Skips the details fetch when the patient is unchanged, unless the caller
                        // forced the refresh.
                        if (Equals(_currentPatientId, newPatientId) && !shouldRefreshSame)
                        {
                            return;
                        }

                        // Recorded before the fetch. Cancellation checks before and after the
                        // fetch reset it to null, so a cancelled fetch is retried on the next
                        // refresh instead of being skipped as the same patient.
                        _currentPatientId = newPatientId;

                        if (cancellationToken.IsCancellationRequested)
                        {
                            _currentPatientId = null;
                            return;
                        }

                        var details = ClinicalSystem.GetTargetSystemPatientDetails(newPatientId);

                        if (cancellationToken.IsCancellationRequested)
                        {
                            _currentPatientId = null;
                            return;
                        }

                        if (details.callresult == CALL_RESULT.SUCCESS)
                        {
                            var patientUpdate = PatientUpdateBuilder.UpdateFrom(details, ClinicalSystem.TargetSystem);

                            // The details are stored before CurrentPatient, so they are already in
                            // place when the setter publishes its change event.
                            this.CurrentPatientDetails = details.CombinedPatientData;
                            this.CurrentPatient = patientUpdate;
                            this.HasPatientRefreshError = false;
                            break;
                        }

                        if (details.callresult == CALL_RESULT.USER_NOT_LOGGED_IN)
                        {
                            _logger.Error(
                                "The patient details request resulted in user not logged in, and now the user context is lost");
                            this.CurrentPatient = null;
                            this.HasPatientRefreshError = true;
                        }
                        else
                        {
                            _logger.Error(
                                String.Format("The patient details request resulted in {0}:{1}", details.callresult,
                                    details.callresult
                                        .ToString())); 
                            this.CurrentPatient = null;
                            this.HasPatientRefreshError = true;
                        }

                        break;

                    // Clearing the remembered id means that selecting the same patient again later
                    // triggers a fresh fetch.
                    case CALL_RESULT.GET_PATIENT_NO_PATIENT_SELECTED:
                        _currentPatientId = null;
                        this.CurrentPatient = null;
                        this.HasPatientRefreshError = false;
                        break;

                    // Matches the outer switch: not being logged in clears the patient but is not
                    // flagged as an error.
                    case CALL_RESULT.USER_NOT_LOGGED_IN:
                        this.CurrentPatient = null;
                        this.HasPatientRefreshError = false;
                        break;

                    case CALL_RESULT.GET_PATIENT_RUNNING_ON_MAIN_THREAD:
                        _logger.Error(
                            "GetCurrentPatient failed because the clinical system was running on the main thread");
                        this.CurrentPatient = null;
                        this.HasPatientRefreshError = true;
                        break;

                    case CALL_RESULT.SYSTEM_NOT_AWAILABLE:
                        this.CurrentPatient = null;
                        this.HasPatientRefreshError = true;
                        break;

                    // The adapter's hash code is logged so that messages from different adapter
                    // instances can be told apart.
                    default:
                        _logger.Error(
                            String.Format("GetCurrentPatient for AdapterInstance: {2} resulted in error {0}:{1}",
                                result, (int)result, ClinicalSystem.GetHashCode()));
                        this.CurrentPatient = null;
                        this.HasPatientRefreshError = true;
                        break;
                }
            }
            catch (Exception x)
            {
                _logger.Error(x, x.Message);
            }
        }
    }
}
