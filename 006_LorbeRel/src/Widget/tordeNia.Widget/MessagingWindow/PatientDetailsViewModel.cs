/*
 * Backs the messaging window's patient panel. It reads the selected patient, that patient's
 * contact details and the last message status from the patient details source, and turns them into
 * display strings, a list of communication channels and a consent summary for the chosen channel.
 * Setting PatientContactDetails rebuilds the channel list and may pick a default channel. Picking
 * a channel in turn recomputes consent and the failed-delivery warning and raises
 * PatientContactChannelChanged. Clinical-system PatientChanged and PatientRefreshed events trigger
 * reloads or consent updates until Dispose unsubscribes them. AllowedPatientContactChannels must
 * be filled before the first load, or no channel is offered.
 */
using TordeNia.Common;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.MyGPService.Repository;
using TordeNia.Widget.Patient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TordeNia.Widget.MessagingWindow
{
    public class PatientDetailsViewModel : EditableViewModelBase, IPatientDetailsViewModel
    {
        /// <summary>
        /// Provides the clinical-system events subscribed to in the constructor, the state refresh
        /// used by the refresh command, and the logged-in token passed to the practice-info lookup.
        /// </summary>
        readonly IBuddyState _buddyState;
        readonly IDispatchProvider _dispatchProvider;
        readonly ITimeProvider _timeProvider;
        /// <summary>
        /// Holds the selected patient record, its communication details and its last message
        /// status; this view model only reads them and asks the source to refresh.
        /// </summary>
        readonly IPatientDetailsSource _patientDetailsSource;
        readonly ITordeNiaConnectRepository _connectRepository;
        string _patientName;
        string _patientNameAgeGender;
        string _patientId;
        /// <summary>
        /// A null value means no consent is recorded for the current channel; ConsentText and
        /// ConsentExplanation then show NONE_AVAILABLE.
        /// </summary>
        ClinicalSystemConsent? _consent;
        string _consentText;
        string _consentExplanation;
        TordeNia.Common.Enums.PatientContactChannel _patientContactChannel;
        string _patientContactDetails;
        string _nhsNumber;
        string _dateOfBirth;
        bool _isRefreshing;
        /// <summary>
        /// Backing field for IsCommunicationChannelSelectionOpen; choosing a channel sets it false,
        /// which closes the selector.
        /// </summary>
        bool _isCommunicationChannelSelectionOption;
        bool _isCommunicationChannelWarningShown;
        public string _communicationChannelWarning;
        ICommunicationChannel _selectedCommunicationChannel;
        bool _isSMSAvailable;
        bool _isNHSAppAvailable;
        bool _isEmailAvailable;
        /// <summary>
        /// The record cached by the last UpdatePatientDetalis call, possibly null. The
        /// SelectedCommunicationChannel setter recomputes consent from it, so a channel change
        /// needs no new lookup.
        /// </summary>
        PatientUpdate _patientUpdate;
        /// <summary>
        /// Set true while UpdatePatientDetalis and the default-selection step of
        /// RefreshCommunicationChannels run, and set false when each finishes.
        /// </summary>
        bool AttemptingPatientLoad;


        /// <summary>
        /// Cleared and refilled in place by RefreshCommunicationChannels. The list instance stays
        /// the same, and changes to its contents raise no notification of their own.
        /// </summary>
        public List<ICommunicationChannel> CommunicationChannels { get; set; } = new List<ICommunicationChannel>();
        public PatientDetailsViewModel(
            IBuddyState buddyState,
            IPatientDetailsSource patientDetailsSource,
            IDispatchProvider dispatchProvider,
            ITimeProvider timeProvider,
            ITordeNiaConnectRepository connectRepository)
        {
            _buddyState = buddyState;
            _patientDetailsSource = patientDetailsSource;
            _dispatchProvider = dispatchProvider;
            _timeProvider = timeProvider;
            _connectRepository = connectRepository;
            // Starts empty. While it is empty, RefreshCommunicationChannels adds no channel, and
            // every availability flag it sets becomes false.
            AllowedPatientContactChannels = new List<TordeNia.Common.Enums.PatientContactChannel>();
            // The refresh runs asynchronously. ConfigureAwait(true) makes the later property
            // updates resume on the calling (UI) context. Execution is blocked while IsRefreshing
            // is true.
            RefreshPatientDetailsCommand = new RelayCommand(
                async _ => await ExecuteRefreshPatientDetailsAsync().ConfigureAwait(true), CanExecuteRefreshPatientDetails);
            // The command parameter carries the channel name, for example "SMS", "NHSApp" or
            // "Email".
            ChangeCommunicationChannelCommand = new RelayCommand(ExecuteChangeCommunicationChannelAsync);

            // These handlers stay attached until Dispose. While attached, the clinical system's
            // events keep a reference to this instance.
            _buddyState.ClinicalSystem.PatientChanged += ClinicalSystem_PatientChanged;
            _buddyState.ClinicalSystem.PatientRefreshed += ClinicalSystem_PatientRefreshed;
        }
        public ICommand ChangeCommunicationChannelCommand { get; }

        /// <summary>
        /// Raised on every assignment to SelectedCommunicationChannel, including null and unchanged
        /// values.
        /// </summary>
        public event EventHandler PatientContactChannelChanged;

        /// <summary>
        /// Gives the channels the caller permits. A channel must appear here before
        /// RefreshCommunicationChannels can add it.
        /// </summary>
        public List<TordeNia.Common.Enums.PatientContactChannel> AllowedPatientContactChannels { get; set; }
        public string PatientName
        {
            get => _patientName;
            private set => SetProperty(ref _patientName, value);
        }

        public string PatientId
        {
            get => _patientId;
            private set => SetProperty(ref _patientId, value);
        }

        public string PatientNameAgeGender
        {
            get => _patientNameAgeGender;
            private set => SetProperty(ref _patientNameAgeGender, value);
        }

        /// <summary>
        /// Selects which consent fields and which last-status branch are used. Selecting a channel
        /// sets it from the channel's Type.
        /// </summary>
        public TordeNia.Common.Enums.PatientContactChannel PatientContactChannel
        {
            get => _patientContactChannel;
            set => SetProperty(ref _patientContactChannel, value);

        }

        public string PatientContactDetails
        {
            get => _patientContactDetails;
            // The value is stored first, so the rebuild and PatientPhoneChanged handlers see it.
            // Both run on every assignment, even when the value is unchanged, because the
            // SetProperty result is not checked.
            set
            {
                SetProperty(ref _patientContactDetails, value);
                RefreshCommunicationChannels();
                PatientPhoneChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsCommunicationChannelSelectionOpen
        {
            get => _isCommunicationChannelSelectionOption;
            set => SetProperty(ref _isCommunicationChannelSelectionOption, value);
        }
        public bool IsCommunicationChannelWarningShown
        {
            get => _isCommunicationChannelWarningShown;
            set => SetProperty(ref _isCommunicationChannelWarningShown, value);
        }

        public string CommunicationChannelWarning
        {
            get => _communicationChannelWarning;
            set => SetProperty(ref _communicationChannelWarning, value);
        }
        public ICommunicationChannel SelectedCommunicationChannel
        {
            get => _selectedCommunicationChannel;
            // Copies the channel's content and type, recomputes consent from the cached record and
            // the warning from the last status, closes the selector, then notifies. A null value
            // leaves the previous contact details and channel type in place. Assigning
            // PatientContactDetails rebuilds the list again. That nested rebuild skips default
            // selection because this selection is already stored.
            set
            {
                SetProperty(ref _selectedCommunicationChannel, value);
                if (value != null)
                {
                    PatientContactDetails = value.Content;
                    PatientContactChannel = value.Type;
                }
                UpdateConsentStatus(_patientUpdate);
                UpdateContactChannelWarningStatus(_patientDetailsSource.LastMessageStatus);
                IsCommunicationChannelSelectionOpen = false;
                PatientContactChannelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Set only by RefreshCommunicationChannels. It is false when the Email entry was added
        /// with an empty address, so an Email entry can be present while this flag is false.
        /// </summary>
        public bool IsEmailAvailable
        {
            get => _isEmailAvailable;
            private set => SetProperty(ref _isEmailAvailable, value);
        }
        public bool IsNHSAppAvailable
        {
            get => _isNHSAppAvailable;
            private set => SetProperty(ref _isNHSAppAvailable, value);
        }
        public bool IsSMSAvailable
        {
            get => _isSMSAvailable;
            private set => SetProperty(ref _isSMSAvailable, value);
        }

        /// <summary>
        /// Matches the parameter text case-insensitively, so "sms" selects the first SMS entry.
        /// Null or any other text leaves the selection unchanged. A matching entry is expected to
        /// be in the list, since First throws when none matches.
        /// </summary>
        private void ExecuteChangeCommunicationChannelAsync(object state)
        {
            var preferredChannel = state?.ToString();
            if (string.Equals(preferredChannel, "SMS", StringComparison.OrdinalIgnoreCase))
            {
                SelectedCommunicationChannel = CommunicationChannels.Where(s => s.Type == TordeNia.Common.Enums.PatientContactChannel.SMS).First();
            }
            else
            if (string.Equals(preferredChannel, "NHSApp", StringComparison.OrdinalIgnoreCase))
            {
                SelectedCommunicationChannel = CommunicationChannels.Where(s => s.Type == TordeNia.Common.Enums.PatientContactChannel.NHSApp).First();
            }
            else
            if (string.Equals(preferredChannel, "Email", StringComparison.OrdinalIgnoreCase))
            {
                SelectedCommunicationChannel = CommunicationChannels.Where(s => s.Type == TordeNia.Common.Enums.PatientContactChannel.Email).First();
            }
        }

        public string NhsNumber
        {
            get => _nhsNumber;
            private set => SetProperty(ref _nhsNumber, value);
        }

        public string DateOfBirth
        {
            get => _dateOfBirth;
            private set => SetProperty(ref _dateOfBirth, value);
        }

        public ClinicalSystemConsent? Consent
        {
            get => _consent;
            private set => SetProperty(ref _consent, value);
        }

        public string ConsentText
        {
            get => _consentText;
            private set => SetProperty(ref _consentText, value);
        }

        public string ConsentExplanation
        {
            get => _consentExplanation;
            private set => SetProperty(ref _consentExplanation, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            // Raising CanExecuteChanged re-evaluates the refresh button, so it is disabled during
            // a refresh and enabled again afterwards. The PatientChanged handler also ignores
            // events while this is true.
            private set
            {
                SetProperty(ref _isRefreshing, value);
                RefreshPatientDetailsCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Decides whether a patient change in the clinical system reloads this panel at once or
        /// only raises PatientOutOfSync.
        /// </summary>
        public bool CanAutoRefresh { get; set; }

        public RelayCommand RefreshPatientDetailsCommand { get; }

        /// <summary>
        /// Performs the first load. AllowedPatientContactChannels should already be filled, because
        /// the load builds the channel list from it.
        /// </summary>
        public void Initialize()
        {
            UpdatePatientDetalis();
        }

        public event EventHandler PatientPhoneChanged;
        /// <summary>
        /// Raised, through the dispatch provider, when a patient change arrives with CanAutoRefresh
        /// false, after the source's TryRefreshAsync completes.
        /// </summary>
        public event EventHandler PatientOutOfSync;
        /// <summary>
        /// Raised when any refresh path throws, whether manual or triggered by a patient change.
        /// </summary>
        public event EventHandler PatientNotInConnect;

        /// <summary>
        /// First refreshes clinical-system state, then the details source, then reloads the
        /// properties. If either refresh throws, the exception is reported only as
        /// PatientNotInConnect and the reload is skipped. The finally block always re-enables the
        /// command.
        /// </summary>
        async Task ExecuteRefreshPatientDetailsAsync()
        {
            IsRefreshing = true;
            try
            {
                // Task.Run moves this call off the calling thread. ConfigureAwait(true) brings the
                // continuation back so the next steps run in the original context.
                await Task.Run(() => _buddyState.RefreshClinicalSystemState(true, System.Threading.CancellationToken.None)).ConfigureAwait(true);
                await _patientDetailsSource.RefreshAsync(true).ConfigureAwait(true);
                UpdatePatientDetalis();
            }
            catch (Exception)
            {
                PatientNotInConnect?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        private bool CanExecuteRefreshPatientDetails(object parameter)
            => IsRefreshing is false;

        public void UpdatePatientDetalis()
        {
            // Reads SelectedPatientUpdate once. The record is cached in _patientUpdate after the
            // fields are filled, and consent is then derived from it.
            AttemptingPatientLoad = true;
            var patient = _patientDetailsSource.SelectedPatientUpdate;
            if (patient != null)
            {
                PatientId = patient.ClinicalSystemId;
                PatientName = patient.FullName;
                // Assigning this rebuilds the channel list and may pick a default channel. The
                // selection setter then overwrites PatientContactDetails with the chosen channel's
                // content, so the mobile number is only the starting value.
                PatientContactDetails = Convert.ToString(patient.MobileNumber);
                NhsNumber = patient.NhsNumber;
                var dob = Convert.ToDateTime(patient.DateOfBirth);
                // Formatted day-month-year. The same parsed value feeds the age shown in
                // PatientNameAgeGender.
                DateOfBirth = dob.ToString("dd-MM-yyyy");
                // Keeps only the first letter of the gender, for example "Male" becomes "M". A
                // null or empty gender becomes "?", so the summary reads "Name (age, M)" or "Name
                // (age, ?)".
                var gender = string.IsNullOrEmpty(patient.Gender) ? "?" : patient.Gender[0].ToString();
                PatientNameAgeGender = string.Format("{0} ({1}, {2})", PatientName, dob.GetAgeAt(_timeProvider.Now), gender);
                ResetIsEdited();
                // The warning is refreshed only when a patient is present. With no patient, the
                // previous warning state stays as it was.
                UpdateContactChannelWarningStatus(_patientDetailsSource.LastMessageStatus);
            }
            else
            {
                // With no selected patient, every display field shows the placeholder. Setting
                // PatientContactDetails still runs the channel rebuild, which empties the list.
                PatientId = Constants.NONE_AVAILABLE;
                PatientName = Constants.NONE_AVAILABLE;
                PatientContactDetails = Constants.NONE_AVAILABLE;
                NhsNumber = Constants.NONE_AVAILABLE;
                DateOfBirth = Constants.NONE_AVAILABLE;
                PatientNameAgeGender = Constants.NONE_AVAILABLE;
            }
            _patientUpdate = patient;
            // With a null record, the consent helpers below set Consent to null and both texts to
            // NONE_AVAILABLE.
            UpdateConsentStatus(_patientUpdate);
            AttemptingPatientLoad = false;
        }

        void UpdateConsentStatus(PatientUpdate patientUpdate)
        {
            // Switches on the channel in PatientContactChannel. Any value other than Email, SMS or
            // NHSApp leaves the consent properties unchanged.
            var selectedCommunicationChannel = PatientContactChannel;
            switch (selectedCommunicationChannel)
            {
                case TordeNia.Common.Enums.PatientContactChannel.Email:
                    UpdateEmailConsent(patientUpdate);
                    break;
                case TordeNia.Common.Enums.PatientContactChannel.SMS:
                    UpdateSmsConsent(patientUpdate);
                    break;
                case TordeNia.Common.Enums.PatientContactChannel.NHSApp:
                    UpdateNHSAppConsent(patientUpdate);
                    break;
            }
        }
        /// <summary>
        /// Shows the warning only when the last status for the current channel is exactly "Failed"
        /// (an ordinal, case-sensitive comparison), and copies that status's message. In every
        /// other case the flag is cleared but the old warning text is kept. A null status object
        /// clears the flag. A channel outside the three cases leaves the flag alone.
        /// </summary>
        void UpdateContactChannelWarningStatus(TordeNia.Common.Patient.GetLastMessageStatusResult lastMessageStatus)
        {
            var selectedCommunicationChannel = PatientContactChannel;
            switch (selectedCommunicationChannel)
            {
                case TordeNia.Common.Enums.PatientContactChannel.Email:
                    if (lastMessageStatus?.LastNHSMailStatus is not null)
                    {
                        if (lastMessageStatus.LastNHSMailStatus.LastStatus == "Failed")
                        {
                            IsCommunicationChannelWarningShown = true;
                            CommunicationChannelWarning = lastMessageStatus.LastNHSMailStatus.Message;
                            return;
                        }
                    }
                    IsCommunicationChannelWarningShown = false;
                    break;
                case TordeNia.Common.Enums.PatientContactChannel.SMS:
                    if (lastMessageStatus?.LastSMSStatus is not null)
                    {
                        if (lastMessageStatus.LastSMSStatus.LastStatus == "Failed")
                        {
                            IsCommunicationChannelWarningShown = true;
                            CommunicationChannelWarning = lastMessageStatus.LastSMSStatus.Message;
                            return;
                        }
                    }
                    IsCommunicationChannelWarningShown = false;
                    break;
                case TordeNia.Common.Enums.PatientContactChannel.NHSApp:
                    if (lastMessageStatus?.LastNHSAppStatus is not null)
                    {
                        if (lastMessageStatus.LastNHSAppStatus.LastStatus == "Failed")
                        {
                            IsCommunicationChannelWarningShown = true;
                            CommunicationChannelWarning = lastMessageStatus.LastNHSAppStatus.Message;
                            return;
                        }
                    }
                    IsCommunicationChannelWarningShown = false;
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the channels in a fixed order, SMS, NHS App, Email, which decides what First()
        /// picks as a fallback. SMS needs only to be allowed. NHS App needs the practice flag, the
        /// allowed list and enrolment. Email needs the practice flag and the allowed list. For
        /// example, with SMS and Email allowed, NHS mail enabled and an empty address, the list is
        /// [SMS, Email("")], IsSMSAvailable is true and IsEmailAvailable is false. With no patient,
        /// the list is emptied and the flags are left unchanged.
        /// </summary>
        public void RefreshCommunicationChannels()
        {
            var patient = _patientDetailsSource.SelectedPatientCommunicationDetails;
            CommunicationChannels.Clear();
            if (patient != null)
            {
                // Practice info is fetched with the logged-in token on every rebuild, which
                // includes each assignment to PatientContactDetails.
                var practiceInfo = _connectRepository.GetPracticeInfo(_buddyState.LoggedInToken);
                if (AllowedPatientContactChannels.Contains(TordeNia.Common.Enums.PatientContactChannel.SMS))
                {
                    var smsChannel = new SMSCommunicationChannel();
                    // The SMS entry is added whatever the mobile number holds, including an empty
                    // value.
                    smsChannel.Content = patient.MobileNumber;
                    CommunicationChannels.Add(smsChannel);
                    IsSMSAvailable = true;
                }
                else
                {
                    IsSMSAvailable = false;
                }
                if (practiceInfo.EnableNHSAppMessaging)
                {
                    if (AllowedPatientContactChannels.Contains(TordeNia.Common.Enums.PatientContactChannel.NHSApp))
                    {
                        if (patient.NHSAppEnrolled)
                        {
                            var nhsAppChannel = new NHSAppCommunicationChannel();
                            // The NHS App entry carries fixed display text instead of an address.
                            // Selecting it copies this text into PatientContactDetails.
                            nhsAppChannel.Content = "NHS App Available";
                            CommunicationChannels.Add(nhsAppChannel);
                            IsNHSAppAvailable = true;
                        }
                        else
                        {
                            IsNHSAppAvailable = false;
                        }
                    }
                    else
                    {
                        IsNHSAppAvailable = false;
                    }
                }
                else
                {
                    IsNHSAppAvailable = false;
                }


                if (practiceInfo.EnableNHSMail)
                {
                    if (AllowedPatientContactChannels.Contains(TordeNia.Common.Enums.PatientContactChannel.Email))
                    {
                        if (!string.IsNullOrEmpty(patient.EmailAddress))
                        {
                            var emailChannel = new EmailCommunicationChannel();
                            emailChannel.Content = patient.EmailAddress;
                            CommunicationChannels.Add(emailChannel);
                            IsEmailAvailable = true;
                        }
                        else
                        {
                            // The Email entry is still added when the address is empty, with empty
                            // content. Only the availability flag reflects the missing address.
                            var emailChannel = new EmailCommunicationChannel();
                            emailChannel.Content = string.Empty;
                            CommunicationChannels.Add(emailChannel);
                            IsEmailAvailable = false;
                        }
                    }
                    else
                    {
                        IsEmailAvailable = false;
                    }
                }
                else
                {
                    IsEmailAvailable = false;
                }


                AttemptingPatientLoad = true;

                // A default is chosen only when the list is non-empty and nothing is selected yet.
                // PrimaryMessagingChannel is compared exactly, and case-sensitively, with "SMS"
                // and "Email". Any other value, including "NHSApp", takes the first entry. For
                // example, primary "Email" with [SMS, Email] selects Email, and primary "Email"
                // with [SMS] falls back to SMS.
                if (CommunicationChannels.Count() > 0)
                {
                    if (SelectedCommunicationChannel is null)
                    {
                        if (practiceInfo.PrimaryMessagingChannel.Equals("SMS"))
                        {
                            if (CommunicationChannels.
                                Where(s => s.Type == TordeNia.Common.Enums.PatientContactChannel.SMS)
                                .Count() > 0)
                            {
                                SelectedCommunicationChannel =
                                CommunicationChannels.Where(s => s.Type
                                == TordeNia.Common.Enums.PatientContactChannel.SMS).First();
                            }
                            else
                            {
                                SelectedCommunicationChannel = CommunicationChannels.First();
                            }
                        }
                        else if (practiceInfo.PrimaryMessagingChannel.Equals("Email"))
                        {
                            if (CommunicationChannels.
                                Where(s => s.Type == TordeNia.Common.Enums.PatientContactChannel.Email)
                                .Count() > 0)
                            {
                                SelectedCommunicationChannel =
                                CommunicationChannels.Where(s => s.Type
                                == TordeNia.Common.Enums.PatientContactChannel.Email).First();
                            }
                            else
                            {
                                SelectedCommunicationChannel = CommunicationChannels.First();
                            }
                        }
                        else
                        {
                            SelectedCommunicationChannel = CommunicationChannels.First();
                        }
                    }
                }

                AttemptingPatientLoad = false;
            }
        }

        /// <summary>
        /// Ignores null updates, updates for the patient already shown, and updates that arrive
        /// during a manual refresh. As an async void handler, it catches exceptions itself so none
        /// escape to the event source. UI-facing work is queued through the dispatch provider
        /// instead of being run directly.
        /// </summary>
        async void ClinicalSystem_PatientChanged(object sender, PatientUpdate patientUpdate)
        {
            if (patientUpdate == null || string.Equals(PatientId, patientUpdate.ClinicalSystemId) || IsRefreshing)
            {
                return;
            }
            if (CanAutoRefresh)
            {
                try
                {
                    // Cleared first so the rebuild during the reload treats the new patient as
                    // having no chosen channel and applies the practice default.
                    SelectedCommunicationChannel = null;
                    await _patientDetailsSource.RefreshAsync(false).ConfigureAwait(true);
                    _dispatchProvider.BeginInvoke(() => UpdatePatientDetalis());
                }
                catch (Exception)
                {
                    _dispatchProvider.BeginInvoke(() => PatientNotInConnect?.Invoke(this, EventArgs.Empty));
                }
            }
            else
            {
                try
                {
                    // Without auto-refresh, the source is only asked to try a refresh. The
                    // displayed fields stay on the old patient, and listeners are told the panel
                    // is out of sync.
                    await _patientDetailsSource.TryRefreshAsync().ConfigureAwait(true);
                    _dispatchProvider.BeginInvoke(() => PatientOutOfSync?.Invoke(this, EventArgs.Empty));
                }
                catch (Exception)
                {
                    _dispatchProvider.BeginInvoke(() => PatientNotInConnect?.Invoke(this, EventArgs.Empty));
                }
            }
        }

        /// <summary>
        /// Acts only on a refresh of the patient currently shown. It recomputes consent from the
        /// fresh record but does not replace _patientUpdate or any other displayed field.
        /// </summary>
        void ClinicalSystem_PatientRefreshed(object sender, PatientUpdate patient)
        {
            if (PatientId != patient.ClinicalSystemId)
            {
                return;
            }

            UpdateConsentStatus(patient);
        }

        /// <summary>
        /// Detaches both clinical-system handlers. After this, patient changes and refreshes no
        /// longer reach this instance.
        /// </summary>
        public void Dispose()
        {
            _buddyState.ClinicalSystem.PatientChanged -= ClinicalSystem_PatientChanged;
            _buddyState.ClinicalSystem.PatientRefreshed -= ClinicalSystem_PatientRefreshed;
        }
        /// <summary>
        /// The final Consent, ConsentText and ConsentExplanation come from ElectiveCareConsent,
        /// paired with the SMS explanation texts. When that value is absent, or the patient is
        /// null, all three fall back to null and NONE_AVAILABLE.
        /// </summary>
        void UpdateSmsConsent(PatientUpdate patient)
        {
            if (patient != null && patient.SmsConsent.HasValue)
            {
                if (patient.SmsConsent.Value)
                {
                    Consent = ClinicalSystemConsent.ConsentGiven;
                }
            }

            var consent = patient?.ElectiveCareConsent;

            if (consent.HasValue)
            {
                // Each recognised value sets all three properties and returns. A value outside
                // these cases falls through to the fallback below.
                switch (consent)
                {
                    case ClinicalSystemConsent.ConsentUnknown:
                        Consent = ClinicalSystemConsent.ConsentUnknown;
                        ConsentText = Constants.CONSENT_NOT_KNOWN;
                        ConsentExplanation = Constants.SMS_CONSENT_NOT_KNOWN_TEXT;
                        return;
                    case ClinicalSystemConsent.ConsentGiven:
                        Consent = ClinicalSystemConsent.ConsentGiven;
                        ConsentText = Constants.CONSENT_OPT_IN;
                        ConsentExplanation = Constants.SMS_CONSENT_OPT_IN_TEXT;
                        return;
                    case ClinicalSystemConsent.ConsentDeclined:
                        Consent = ClinicalSystemConsent.ConsentDeclined;
                        ConsentText = Constants.CONSENT_OPT_OUT;
                        ConsentExplanation = Constants.SMS_CONSENT_OPT_OUT_TEXT;
                        return;
                }
            }

            Consent = null;
            ConsentText = Constants.NONE_AVAILABLE;
            ConsentExplanation = Constants.NONE_AVAILABLE;
        }
        /// <summary>
        /// Same steps as the SMS version, but reads ElectiveCareEmailConsent and uses the Email
        /// explanation texts.
        /// </summary>
        void UpdateEmailConsent(PatientUpdate patient)
        {
            if (patient != null && patient.SmsConsent.HasValue)
            {
                if (patient.SmsConsent.Value)
                {
                    Consent = ClinicalSystemConsent.ConsentGiven;
                }
            }

            var consent = patient?.ElectiveCareEmailConsent;

            if (consent.HasValue)
            {
                switch (consent)
                {
                    case ClinicalSystemConsent.ConsentUnknown:
                        Consent = ClinicalSystemConsent.ConsentUnknown;
                        ConsentText = Constants.CONSENT_NOT_KNOWN;
                        ConsentExplanation = Constants.EMAIL_CONSENT_NOT_KNOWN_TEXT;
                        return;
                    case ClinicalSystemConsent.ConsentGiven:
                        Consent = ClinicalSystemConsent.ConsentGiven;
                        ConsentText = Constants.CONSENT_OPT_IN;
                        ConsentExplanation = Constants.EMAIL_CONSENT_OPT_IN_TEXT;
                        return;
                    case ClinicalSystemConsent.ConsentDeclined:
                        Consent = ClinicalSystemConsent.ConsentDeclined;
                        ConsentText = Constants.CONSENT_OPT_OUT;
                        ConsentExplanation = Constants.EMAIL_CONSENT_OPT_OUT_TEXT;
                        return;
                }
            }

            Consent = null;
            ConsentText = Constants.NONE_AVAILABLE;
            ConsentExplanation = Constants.NONE_AVAILABLE;
        }
        /// <summary>
        /// Same steps as the SMS version, also reading ElectiveCareConsent, but using the NHS
        /// explanation texts.
        /// </summary>
        void UpdateNHSAppConsent(PatientUpdate patient)
        {
            if (patient != null && patient.SmsConsent.HasValue)
            {
                if (patient.SmsConsent.Value)
                {
                    Consent = ClinicalSystemConsent.ConsentGiven;
                }
            }

            var consent = patient?.ElectiveCareConsent;

            if (consent.HasValue)
            {
                switch (consent)
                {
                    case ClinicalSystemConsent.ConsentUnknown:
                        Consent = ClinicalSystemConsent.ConsentUnknown;
                        ConsentText = Constants.CONSENT_NOT_KNOWN;
                        ConsentExplanation = Constants.NHS_CONSENT_NOT_KNOWN_TEXT;
                        return;
                    case ClinicalSystemConsent.ConsentGiven:
                        Consent = ClinicalSystemConsent.ConsentGiven;
                        ConsentText = Constants.CONSENT_OPT_IN;
                        ConsentExplanation = Constants.NHS_CONSENT_OPT_IN_TEXT;
                        return;
                    case ClinicalSystemConsent.ConsentDeclined:
                        Consent = ClinicalSystemConsent.ConsentDeclined;
                        ConsentText = Constants.CONSENT_OPT_OUT;
                        ConsentExplanation = Constants.NHS_CONSENT_OPT_OUT_TEXT;
                        return;
                }
            }

            Consent = null;
            ConsentText = Constants.NONE_AVAILABLE;
            ConsentExplanation = Constants.NONE_AVAILABLE;
        }
    }
}
