/*
 * Base view model for a window that composes a message to a patient. It switches the window
 * between the compose view and several child views, decides whether a message may be sent, and
 * takes a send through consent and confirmation steps. The constructor creates one patient details
 * source, which the details and message input view models share. Events from those children and
 * from the clinical system change ContentViewModel. InitializeAsync must run after construction:
 * it refreshes the patient, loads SMS and email settings, passes them to the derived class and
 * then picks the first view. Changes made from background sends go through the dispatch provider.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.Common.Patient;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Exceptions;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.UserConfirmation;
using TordeNia.Widget.Commands.Application;

using ClinicalSystem = TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Email;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.Manager;
using TordeNia.Widget.MyGPService.Repository;
using TordeNia.Widget.Patient;
using TordeNia.Widget.PatientSelection;
using TordeNia.Widget.Video;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.DataAccess.Patient;
using System.ComponentModel;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Derived classes set up the message input, build the request info for the proceed step and do
    /// the actual send. This base class handles the patient refresh, the view switching and the
    /// checks made before sending.
    /// </summary>
    public abstract class SendMessageViewModelBase : ViewModelBase, IDisposable
    {
        private readonly IUserConfirmationProvider _userConfirmationProvider;
        private readonly ISettingsService _settingsService;
        private readonly ITimeProvider _timeProvider;
        private readonly IPatientRepository _patientRepository;
        /// <summary>
        /// Both factories are called each time their event occurs, so every out-of-sync or consent
        /// prompt gets a new view model.
        /// </summary>
        private readonly Func<IPatientChangedViewModel> _patientChangedViewModelFactory;
        private readonly Func<IConnectSmsConsentViewModel> _connectSmsConsentViewModelFactory;
        private readonly IDispatchProvider _dispatchProvider;

        /// <summary>
        /// Shown when no clinical records system is loaded and there is no current patient.
        /// </summary>
        private IPatientSelectionViewModel _patientSelectionViewModel;
        /// <summary>
        /// The view currently displayed. It is often this instance itself, which acts as the
        /// compose view.
        /// </summary>
        private IViewModel _contentViewModel;
        private string _windowTitle;
        private bool _isDisabled;
        /// <summary>
        /// Cached by InitializeAsync so ResetAsync can run the input setup again without fetching
        /// settings. Null until InitializeAsync has loaded them.
        /// </summary>
        private SMSSettings _smsSettings;
        private EmailSettings _emailSettings;

        protected readonly ISettingsProvider SettingsProvider;

        /// <summary>
        /// Called from InitializeAsync and again from ResetAsync after a patient switch, so
        /// implementations must cope with being called more than once.
        /// </summary>
        protected abstract Task InitializeMessageInputAsync(SMSSettings smsSettings, EmailSettings emailSettings);

        /// <summary>
        /// The result goes to ProceedViewModelFactory.CreateWithSender, which decides whether a
        /// confirmation view is needed.
        /// </summary>
        protected abstract ProcessMessageRequestInfo GetProceedInfo(bool isConsentGiven, ISendMessageParams sendMessageParameters, DateTime? messageTime = null);

        /// <summary>
        /// Runs directly when no confirmation view is needed, otherwise from that view's Confirmed
        /// event.
        /// </summary>
        protected abstract Task ProceedSendMessageAsync(ISendMessageParams sendMessageParams);

        public SendMessageViewModelBase(
            Func<IPatientDetailsSource, IPatientDetailsViewModel> patientDetailsViewModelFactory,
            Func<IPatientDetailsSource, IMessageInputViewModel> messageInputViewModelFactory,
            Func<IPatientDetailsSource> patientDetailsSourceFactory,
            Func<INoPatientViewModel> noPatientViewModelFactory,
            Func<IPatientChangedViewModel> patientChangedViewModelFactory,
            Func<IConnectSmsConsentViewModel> connectSmsConsentViewModelFactory,
            Func<IPatientSelectionViewModel> patientSelectionViewModelFactory,
            Func<IPatientNotInConnectViewModel> patientNotInConnectViewModelFactory,
            IUserConfirmationProvider userConfirmationProvider,
            IBuddyState buddyState,
            ISettingsService settingsService,
            ISettingsProvider settingsProvider,
            ITimeProvider timeProvider,
            IPatientRepository patientRepository,
            IDispatchProvider dispatchProvider)
        {
            // Created first because the message input and patient details view models both receive
            // this same source.
            PatientDetailsSource = patientDetailsSourceFactory();
            MessageInputViewModel = messageInputViewModelFactory(PatientDetailsSource);
            NoPatientViewModel = noPatientViewModelFactory();

            _patientChangedViewModelFactory = patientChangedViewModelFactory;
            _connectSmsConsentViewModelFactory = connectSmsConsentViewModelFactory;
            _userConfirmationProvider = userConfirmationProvider;

            PatientNotInConnectViewModel = patientNotInConnectViewModelFactory();
            _patientSelectionViewModel = patientSelectionViewModelFactory();
            _patientSelectionViewModel.PatientSelected += patientSelectionViewModel_PatientSelected;

            BuddyState = buddyState;
            SettingsProvider = settingsProvider;
            _settingsService = settingsService;
            _timeProvider = timeProvider;
            _patientRepository = patientRepository;

            PatientDetailsViewModel = patientDetailsViewModelFactory(PatientDetailsSource);
            IsEdited = false;
            PatientDetailsViewModel.PatientPhoneChanged += PatientDetailsViewModel_PatientPhoneChanged;
            PatientDetailsViewModel.IsEditedChanged += PatientDetailsViewModel_Edited;
            PatientDetailsViewModel.PatientOutOfSync += PatientDetailsViewModel_PatientOutOfSync;
            PatientDetailsViewModel.PatientNotInConnect += PatientDetailsViewModel_PatientNotInConnect;

            MessageInputViewModel.IsEditedChanged += MessageInputViewModel_Edited;
            // ClinicalSystem reads BuddyState.ClinicalSystem, so this subscription works only
            // because BuddyState is assigned above. Dispose removes it.
            ClinicalSystem.PatientChanged += ClinicalSystemPatientChanged;

            // CanExecute is re-evaluated when the patient phone or the input's
            // CommunicationDetails changes, through RaiseCanExecuteChanged.
            SendMessageCommand = new RelayCommand(
                async _ => await ExecuteSendMessageAsync(), CanExecuteSendMessage);

            _dispatchProvider = dispatchProvider;
        }

        /// <summary>
        /// Handles a patient picked manually. The patient is stored as current before the refresh,
        /// so the refresh loads that patient. If the patient is missing from Connect, the
        /// not-in-connect view is shown and the details update and view switch are skipped.
        /// </summary>
        private async void patientSelectionViewModel_PatientSelected(object sender, PatientUpdate patientUpdate)
        {
            BuddyState.CurrentPatient = patientUpdate;
            try
            {
                await PatientDetailsSource.RefreshAsync(true);
            }
            catch (PatientInfoV2Exception)
            {
                ShowPatientNotInConnectView();
                return;
            }
            PatientDetailsViewModel.UpdatePatientDetalis();

            // An empty property name tells bindings that every property may have changed.
            OnPropertyChanged(string.Empty);

            ContentViewModel = this;
        }

        public RelayCommand SendMessageCommand { get; }

        public IPatientDetailsViewModel PatientDetailsViewModel { get; }
        public IMessageInputViewModel MessageInputViewModel { get; }

        /// <summary>
        /// Set to true by edits in either child view model and never reset to false in this class.
        /// </summary>
        public bool IsEdited { get; private set; }

        public bool IsDisabled => _isDisabled;

        public string WindowTitle
        {
            get => _windowTitle;
            // WindowTitleChanged fires on every assignment, whether or not SetProperty sees a new
            // value.
            protected set
            {
                SetProperty(ref _windowTitle, value);
                WindowTitleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IViewModel ContentViewModel
        {
            get => _contentViewModel;
            protected set
            {
                // The allowed channels are reset before the view changes: an invite allows SMS
                // only, and a message allows SMS, Email and NHSApp. Any other view, such as the
                // no-patient view, leaves the list as it is. Assigning this instance has the same
                // effect when the derived type is SendMessageViewModel.
                if (value is SendInviteViewModel)
                {
                    PatientDetailsViewModel.AllowedPatientContactChannels.Clear();
                    PatientDetailsViewModel.AllowedPatientContactChannels.Add(PatientContactChannel.SMS);
                    PatientDetailsViewModel.RefreshCommunicationChannels();
                }
                else if (value is SendMessageViewModel)
                {
                    PatientDetailsViewModel.AllowedPatientContactChannels.Clear();
                    PatientDetailsViewModel.AllowedPatientContactChannels.Add(PatientContactChannel.SMS);
                    PatientDetailsViewModel.AllowedPatientContactChannels.Add(PatientContactChannel.Email);
                    PatientDetailsViewModel.AllowedPatientContactChannels.Add(PatientContactChannel.NHSApp);
                    PatientDetailsViewModel.RefreshCommunicationChannels();
                }
                SetProperty(ref _contentViewModel, value);
            }
        }

        public virtual async Task InitializeAsync()
        {
            try
            {
                var isPatientNotInConnect = false;
                // Without a loaded clinical system the current patient is cleared, so
                // UpdatePatient later shows the patient selection view.
                if (!BuddyState.IsClinicalRecordsSystemLoaded)
                {
                    BuddyState.ClearCurrentPatient();
                }
                else
                {
                    try
                    {
                        await PatientDetailsSource.RefreshAsync(true);
                        PatientDetailsViewModel.UpdatePatientDetalis();
                    }
                    catch (PatientInfoV2Exception)
                    {
                        // A flag is set instead of returning, so settings still load and the input
                        // is initialised before the not-in-connect view is shown.
                        isPatientNotInConnect = true;
                    }
                }

                _smsSettings = await _settingsService.GetSmsSettingsAsync();
                _emailSettings = await _settingsService.GetEmailSettingsAsync();

                // The settings are fetched one after the other and both are complete before the
                // derived class sets up its input.
                await InitializeMessageInputAsync(_smsSettings, _emailSettings);

                // Subscribed after input setup, so property changes raised during
                // InitializeMessageInputAsync do not refresh the command.
                MessageInputViewModel.PropertyChanged += MessageInputViewModel_PropertyChanged;

                if (isPatientNotInConnect)
                {
                    ShowPatientNotInConnectView();
                }
                else
                {
                    UpdatePatient();
                }
            }
            catch (BuddyNonCriticalException)
            {
                throw;
            }
            catch (PatientInfoV2Exception)
            {
                ShowPatientNotInConnectView();
            }
            catch (Exception exception)
            {
                throw new SendMessageCommandException("Something went wrong while initialising SendMessageViewModel", exception);
            }
        }

        public void Dispose()
        {
            // Releases the two child view models created here and detaches from the clinical
            // system so it stops calling UpdatePatient.
            PatientDetailsViewModel.Dispose();
            NoPatientViewModel.Dispose();
            ClinicalSystem.PatientChanged -= ClinicalSystemPatientChanged;
        }

        public event EventHandler WindowTitleChanged;

        protected ITordeNiaConnectRepository ConnectRepository { get; }

        protected IPatientDetailsSource PatientDetailsSource { get; }

        protected IBuddyState BuddyState { get; }

        public INoPatientViewModel NoPatientViewModel { get; }

        public IPatientNotInConnectViewModel PatientNotInConnectViewModel { get; private set; }
        
        /// <summary>
        /// True only for the SMS channel when the entered number, trimmed, equals the stored mobile
        /// number, trimmed. For example, " 123 " matches "123". A missing stored number counts as
        /// empty.
        /// </summary>
        protected bool DoesPhoneNumberMatch => 
            PatientDetailsViewModel.PatientContactChannel == PatientContactChannel.SMS ? 
                string.Equals(PatientDetailsViewModel.PatientContactDetails.Trim(), (PatientDetailsSource.SelectedPatientCommunicationDetails?.MobileNumber ?? string.Empty).Trim()) : 
                false;

        /// <summary>
        /// Null unless the channel is SMS and the entered number differs from the record. In that
        /// case it is the trimmed entered number, so a send overrides the recorded number only when
        /// the user changed it.
        /// </summary>
        protected string CustomMobileNumber => PatientDetailsViewModel.PatientContactChannel == PatientContactChannel.SMS ? 
            !DoesPhoneNumberMatch ? PatientDetailsViewModel.PatientContactDetails.Trim() : null : 
            null;

        /// <summary>
        /// Unlike the phone check, the email values are not trimmed and string.Equals compares them
        /// ordinally, so "A@x" and "a@x" do not match.
        /// </summary>
        protected bool DoesEmailMatch => 
            PatientDetailsViewModel.PatientContactChannel == PatientContactChannel.Email ? 
                string.Equals(PatientDetailsViewModel.PatientContactDetails, PatientDetailsSource.SelectedPatientCommunicationDetails?.EmailAddress) : 
                false;

        /// <summary>
        /// Null when the channel is not Email or when the entered address equals the recorded one.
        /// Otherwise it is the entered address exactly as typed.
        /// </summary>
        protected string CustomEmailAddress => PatientDetailsViewModel.PatientContactChannel == PatientContactChannel.Email ?
            !DoesEmailMatch ? PatientDetailsViewModel.PatientContactDetails : null : 
            null;

        /// <summary>
        /// Seconds are dropped and only hour and minute are compared. The start time counts as in
        /// hours and the end time as out of hours. With start 08:00 and end 18:00: 08:00 is in
        /// hours, 07:59 and 18:00 are out of hours.
        /// </summary>
        protected bool IsMesageTimeOutOfHours(DateTime? messageTime = null)
        {
            TimeSpan time;
            if (messageTime.HasValue)
            {
                time = new TimeSpan(messageTime.Value.Hour, messageTime.Value.Minute, 0);
            }
            else
            {
                // With no message time given, the current time from the time provider is used.
                time = new TimeSpan(_timeProvider.Now.Hour, _timeProvider.Now.Minute, 0);
            }
            return time < SettingsProvider.WorkingHoursStartTime || time >= SettingsProvider.WorkingHoursEndTime;
        }

        public override Window OwningWindow
        {
            get => base.OwningWindow;
            // The owner is passed to the no-patient and not-in-connect views so they share this
            // window.
            set
            {
                base.OwningWindow = value;
                NoPatientViewModel.OwningWindow = value;
                PatientNotInConnectViewModel.OwningWindow = value;
            }
        }

        protected bool CanAutoRefresh { get; set; }

        protected ClinicalSystem.IClinicalSystemAdapter ClinicalSystem => BuddyState.ClinicalSystem;

        /// <summary>
        /// Refreshes after the selected patient has changed. If the patient is not in Connect, the
        /// view switches but the details update and input setup still run. It uses cached settings,
        /// so InitializeAsync must have run first.
        /// </summary>
        protected virtual async Task ResetAsync()
        {
            try
            {
                await PatientDetailsSource.RefreshAsync(true);
            }
            catch (PatientInfoV2Exception)
            {
                ShowPatientNotInConnectView();
            }

            PatientDetailsViewModel.UpdatePatientDetalis();

            await InitializeMessageInputAsync(_smsSettings, _emailSettings);
        }

        private void ClinicalSystemPatientChanged(object sender, PatientUpdate patient)
        {
            // Only picks the view again. The patient data itself is not refreshed here.
            UpdatePatient();
        }

        private void MessageInputViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes on the input do not affect whether the message can be sent.
            if (e.PropertyName == "CommunicationDetails")
            {
                SendMessageCommand.RaiseCanExecuteChanged();
            }
        }

        private void PatientDetailsViewModel_PatientPhoneChanged(object sender, EventArgs e)
        {
            SendMessageCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Lets derived classes apply the same readiness rule without going through the command.
        /// </summary>
        protected bool CanTransmit => CanExecuteSendMessage(null);

        /// <summary>
        /// A send needs non-empty message text, no input error and non-empty contact details.
        /// </summary>
        private bool CanExecuteSendMessage(object arg) =>
            !string.IsNullOrEmpty(MessageInputViewModel.MessageText) &&
            !MessageInputViewModel.HasInputError &&
            !string.IsNullOrEmpty(PatientDetailsViewModel.PatientContactDetails);

        /// <summary>
        /// With a patient and a loaded system the compose view is always shown. With a patient but
        /// no system, it replaces only an empty view, the no-patient view or the not-in-connect
        /// view, so a consent or confirmation prompt stays on screen.
        /// </summary>
        protected virtual void UpdatePatient()
        {
            if (BuddyState.CurrentPatient != null)
            {
                if (BuddyState.IsClinicalRecordsSystemLoaded)
                {
                    ContentViewModel = this;
                }
                else if (ContentViewModel == null
                    || ContentViewModel is NoPatientViewModel
                    || ContentViewModel is PatientNotInConnectViewModel)
                {
                    ContentViewModel = this;
                }
                return;
            }

            // Without a patient: with no system loaded the user picks a patient, otherwise the
            // no-patient view is shown.
            if (!BuddyState.IsClinicalRecordsSystemLoaded)
            {
                ContentViewModel = _patientSelectionViewModel;
                return;
            }

            ContentViewModel = NoPatientViewModel;
        }

        /// <summary>
        /// Completes with true at once unless the selected patient has excludeSending set.
        /// Otherwise it shows the consent view and returns a pending task. That task completes with
        /// false on cancel, or with true after ConfirmConnectSmsConsentAsync has finished.
        /// </summary>
        protected Task<bool> EnsureConnectMessagingEnabled()
        {
            var patientInfo = PatientDetailsSource.SelectedPatientV2;

            var shouldDisplayPatient = patientInfo != null && patientInfo.excludeSending;
            if (!shouldDisplayPatient)
            {
                return Task.FromResult(true);
            }

            var resultSource = new TaskCompletionSource<bool>();
            var contentViewModel = _connectSmsConsentViewModelFactory();

            contentViewModel.Canceled += (a, e) => resultSource.SetResult(false);
            contentViewModel.Confirmed += async (a, e) =>
            {
                await ConfirmConnectSmsConsentAsync();
                resultSource.SetResult(true);
            };
            // The view and title change through the dispatcher because this can run during a
            // background send.
            _dispatchProvider.Invoke(() =>
            {
                ContentViewModel = contentViewModel;
                WindowTitle = "Patient consent required";
            });
            // The executing flag is cleared while the task is still pending, so the window leaves
            // its sending state while it waits for the user's answer.
            SetIsExecutingSend(false);

            return resultSource.Task;
        }

        private async Task ConfirmConnectSmsConsentAsync()
        {
            try
            {
                // Clears the exclusion in the repository, then mirrors the change on the local
                // copy so later checks see consent as given.
                await _patientRepository.SetExcludeSendingAsync(PatientDetailsSource.SelectedPatientV2.id, false);
                PatientDetailsSource.SelectedPatientV2.excludeSending = false;
                await PatientDetailsSource.RefreshAsync(false);
            }
            catch (BuddyNonCriticalException)
            {
                throw;
            }
            catch (PatientInfoV2Exception)
            {
                ShowPatientNotInConnectView();
            }
            catch (Exception exception)
            {
                // Errors other than non-critical and not-in-connect exceptions are wrapped with a
                // sending message, because this runs as part of a send.
                throw new SendMessageCommandException("Something went wrong while sending the message", exception);
            }
        }

        /// <summary>
        /// The field update and the refresh of all bindings both run through the dispatcher, so
        /// callers on background threads can use it.
        /// </summary>
        public void SetDisabled(bool value) => _dispatchProvider.Invoke(() =>
        {
            _isDisabled = value;
            OnPropertyChanged(string.Empty);
        });

        public void SetIsExecutingSend(bool value) => _dispatchProvider.Invoke(() =>
        {
            IsExecutingSend = value;
            OnPropertyChanged(string.Empty);
        });

        public bool IsExecutingSend { get; set; }


        public async Task ExecuteSendMessageAsync()
        {
        }

        public async Task ExecuteSendMessageAsyncOnBackground(ISendMessageParams sendMessageParams)
        {
            // The confirmation prompt runs only when a self-book attachment exists, because &&
            // skips it otherwise. Declining it ends the method with nothing sent.
            var doesContainSelfbookAttachment = MessageInputViewModel.Attachments.OfType<SelfbookAttachment>().Any();
            var isConfirmed = doesContainSelfbookAttachment
                && await _userConfirmationProvider.ConfirmAsync(this, "The message holds a self-book link: the patient will be able to book an appointment.", "Continue");

            if (!doesContainSelfbookAttachment || isConfirmed)
            {
                // An exact type comparison: only email parameters skip the Connect consent check,
                // and a subclass of them would not.
                if (sendMessageParams.GetType() != typeof(Email.SendEmailViewModel.SendMessageParameters)
                    && !await EnsureConnectMessagingEnabled())
                {
                    // Consent was declined, so the compose view and its title come back and the
                    // window is enabled again.
                    _dispatchProvider.Invoke(() =>
                    {
                        ContentViewModel = this;
                        WindowTitle = "Send message";
                    });
                    SetIsExecutingSend(false);
                    SetDisabled(false);
                    return;
                }

                // Consent is read from the details view model at this moment, not from the cached
                // patient.
                var proceedInfo =
                    GetProceedInfo(
                        PatientDetailsViewModel.Consent == ClinicalSystemConsent.ConsentGiven,
                        sendMessageParams);
                var proceedViewModel = ProceedViewModelFactory.CreateWithSender(BuddyState, proceedInfo, SettingsProvider);

                // A null proceed view model means no confirmation step is needed, so the message
                // is sent at once.
                if (proceedViewModel is null)
                {
                    await ProceedSendMessageAsync(sendMessageParams);
                }
                else
                {
                    // The handlers are attached before the view is shown, so an early confirm or
                    // cancel is not lost.
                    proceedViewModel.Confirmed += async (s, args) =>
                    {
                        await ProceedSendMessageAsync(sendMessageParams);
                    };
                    proceedViewModel.Canceled += (s, args) =>
                    {
                        // Cancel brings back the close button and the compose view without
                        // sending.
                        ShowWindowCloseButton();
                        ContentViewModel = this;
                    };
                    _dispatchProvider.Invoke(() =>
                    {
                        WindowTitle = "Confirm message";
                        ContentViewModel = proceedViewModel;
                    });
                    // The window is enabled again while the user reviews the confirmation view.
                    SetDisabled(false);
                    SetIsExecutingSend(false);
                }
            }
        }

        private void PatientDetailsViewModel_Edited(object sender, EventArgs e)
        {
            IsEdited = true;
        }

        private void MessageInputViewModel_Edited(object sender, EventArgs e)
        {
            IsEdited = true;
        }

        /// <summary>
        /// Raised when the patient being messaged differs from the one open in the clinical system.
        /// The prompt shows both patients. Continue keeps the current patient. Switch adopts the
        /// clinical system's patient and rebuilds the input.
        /// </summary>
        private void PatientDetailsViewModel_PatientOutOfSync(object sender, EventArgs e)
        {
            var contentViewModel = _patientChangedViewModelFactory();
            contentViewModel.BuddyPatient = PatientDetailsSource.SelectedPatientUpdate;
            contentViewModel.ClinicalSystemPatient = PatientDetailsSource.ClinicalSystemPatientUpdate;
            contentViewModel.ContinueRequested += (s, args) =>
            {
                ContentViewModel = this;
            };
            contentViewModel.SwitchPatientRequested += async (s, args) =>
            {
                // The channel is cleared before the swap so a channel chosen for the old patient
                // does not carry over.
                PatientDetailsViewModel.SelectedCommunicationChannel = null;
                PatientDetailsSource.SelectedPatientUpdate = PatientDetailsSource.ClinicalSystemPatientUpdate;
                PatientDetailsSource.SelectedPatientV2 = PatientDetailsSource.ClinicalSystemPatientV2;
                PatientDetailsSource.SelectedPatientCommunicationDetails = PatientDetailsSource.ClinicalSystemPatientCommunicationDetails;
                await ResetAsync();
                ContentViewModel = this;
            };
            // The prompt replaces only a compose-style view, so a consent or confirmation view
            // already on screen stays.
            if (ContentViewModel is SendMessageViewModel
                || ContentViewModel is SendInviteViewModel
                || ContentViewModel is SendEmailViewModel)
            {
                ContentViewModel = contentViewModel;
            }
        }

        private void PatientDetailsViewModel_PatientNotInConnect(object sender, EventArgs e)
        {
            ShowPatientNotInConnectView();
        }

        private void ShowPatientNotInConnectView()
        {
            ContentViewModel = PatientNotInConnectViewModel;
        }

        /// <summary>
        /// Only an exact SlimWindow is changed. Other window types and a null owner are left alone.
        /// </summary>
        internal void ShowWindowCloseButton()
        {
            _dispatchProvider.Invoke(() =>
            {
                var window = OwningWindow;
                if (window != null)
                    if (window.GetType() == typeof(SlimWindow))
                    {
                        ((SlimWindow)window).ShowCloseButton();
                    }
            });
        }

        internal void HideWindowCloseButton()
        {
            _dispatchProvider.Invoke(() =>
            {
                var window = OwningWindow;
                if (window != null && window.GetType() == typeof(SlimWindow))
                {
                    ((SlimWindow)window).HideCloseButton();
                }
            });
        }
    }
}
