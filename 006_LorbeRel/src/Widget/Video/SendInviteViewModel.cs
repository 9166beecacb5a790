/*
 * Sends a patient a video-session invite and then shows a confirmation view. The send command
 * builds a SendMessageParameters from the current patient and runs ProceedSendMessageAsync on a
 * thread-pool thread. That method creates the session through the video repository and then swaps
 * the content to the message-sent view on the UI thread. The message input is seeded from a
 * template fetched from the video repository, and ResetAsync restores that cached template.
 * IsSending and IsLoading gate the command: they are set before a send and cleared after it
 * completes, after a handled failure, or when an exception reaches ExecuteSendMessageAsync.
 */
using System;
using System.Windows;
using TordeNia.Widget.Common;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.MessagingWindow;
using System.Threading.Tasks;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DataAccess.Video;
using TordeNia.Widget.Manager;
using TordeNia.Widget.DataAccess.Messaging;
using TordeNia.Widget.MessageDialogs;
using TordeNia.Widget.PatientSelection;
using TordeNia.Widget.BuddyCommon.Exceptions;
using TordeNia.Widget.Common.UserConfirmation;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Common.Logging;
using TordeNia.DataAccess.Patient;

namespace TordeNia.Widget.Video
{
	/// <summary>
	/// Builds on the shared send-message base and swaps in video-session creation as the send step.
	/// </summary>
	public class SendInviteViewModel : SendMessageViewModelBase, ISendInviteViewModel
    {
        private readonly IVideoRepository _videoRepository;
        private Visibility                   _patientChangedAlertVisibility;
        private MessageSentViewModel         _messageSentViewModel;
        /// <summary>
        /// The template's editable text and non-editable appendix are cached here so ResetAsync can
        /// restore them without fetching the template again.
        /// </summary>
        private string                       _defaultMessageText;
        private string                       _defaultMessageAppendix;
        private readonly IDispatchProvider _dispatchProvider;
        private readonly IBuddyLogger _logger;

        public SendInviteViewModel(
            Func<IPatientDetailsSource, IPatientDetailsViewModel>  patientDetailsViewModelFactory,
            Func<IPatientDetailsSource, IMessageInputViewModel>    messageInputViewModelFactory,
            Func<IPatientDetailsSource>                            patientDetailsSourceFactory,
            Func<INoPatientViewModel>                              noPatientViewModelFactory,
            Func<IPatientChangedViewModel>                         patientChangedViewModelFactory,
            Func<MessageSentViewModel>                             messageSentViewModelFactory,
            Func<IConnectSmsConsentViewModel>                      connectSmsConsentViewModelFactory,
            Func<IPatientSelectionViewModel>                       patientSelectionViewModelFactory,
            Func<IPatientNotInConnectViewModel>                    patientNotInConnectViewModelFactory,
            IUserConfirmationProvider                              userConfirmationProvider,
            IBuddyState                                            buddyState,
            ISettingsService                                       settingsService,
            ISettingsProvider                                      settingsProvider,
            IVideoRepository                                       videoRepository,
            ITimeProvider                                          timeProvider,
            IPatientRepository                                     patientRepository,
            IDispatchProvider                                    dispatchProvider,
            IBuddyLoggerFactory                                  loggerFactory)
            : base(patientDetailsViewModelFactory,
                   messageInputViewModelFactory,
                   patientDetailsSourceFactory,
                   noPatientViewModelFactory,
                   patientChangedViewModelFactory,
                   connectSmsConsentViewModelFactory,
                   patientSelectionViewModelFactory,
                   patientNotInConnectViewModelFactory,
                   userConfirmationProvider,
                   buddyState,
                   settingsService,
                   settingsProvider,
                   timeProvider,
                   patientRepository,
                   dispatchProvider)
        {
            _videoRepository   = videoRepository;
            // One message-sent view model is created per instance, and every successful send
            // refreshes and reuses it.
            _messageSentViewModel   = messageSentViewModelFactory();
            _dispatchProvider       = dispatchProvider;
            _logger                 = loggerFactory.GetLoggerFor<SendInviteViewModel>();

            this.SendMessageCommand = new RelayCommand(async _ => await ExecuteSendMessageAsync(), this.CanExecuteSendMessage);
        }

        public RelayCommand SendMessageCommand { get; }

        /// <summary>
        /// Stores nothing itself and forwards to the base class's executing-send state, so the base
        /// sees the same flag.
        /// </summary>
        private bool IsSending { get => IsExecutingSend; set => SetIsExecutingSend(value); }

        private bool IsLoading { get; set; }

        /// <summary>
        /// The send command does nothing while the consent view is showing.
        /// </summary>
        private bool IsCheckingConnectSmsConsent => ContentViewModel is IConnectSmsConsentViewModel;

        /// <summary>
        /// Prefers the patient update picked in the details source and falls back to the shared
        /// state's current patient.
        /// </summary>
        private Patient.PatientUpdate CurrentPatient() => PatientDetailsSource.SelectedPatientUpdate ?? BuddyState.CurrentPatient;

        /// <summary>
        /// Enabled only when no send is in progress, nothing is loading, and the base reports
        /// CanTransmit, so a second click cannot start a parallel send.
        /// </summary>
        private bool CanExecuteSendMessage(object arg)
        {
            bool isSending = this.IsSending;
            bool isLoading = this.IsLoading;
            bool canTransmit = this.CanTransmit;
            return !isSending && !isLoading && canTransmit;
        }

        public Visibility PatientChangedAlertVisibility
        {
            get
            {
                return _patientChangedAlertVisibility;
            }
            set
            {
                SetProperty(ref _patientChangedAlertVisibility, value, "PatientChangedAlertVisibility");
            }
        }

        protected override async Task ProceedSendMessageAsync(ISendMessageParams sendMessageParameters)
        {
            // The cast throws InvalidCastException for any other ISendMessageParams
            // implementation, so callers must pass this nested type.
            var formattedParameters = (SendMessageParameters)sendMessageParameters;

            try
            {
                // The request reads the message text at this point, and the appendix is not part
                // of it.
                CreateVideoSessionReponse videoSessionData = await _videoRepository.CreateVideoSessionAsync(CreateCreateVideoSessionRequest());
                // This code runs on a worker thread from Task.Run, so the bound properties are
                // changed through a synchronous dispatcher call.
                _dispatchProvider.Invoke(() =>
                {
                    this.WindowTitle = "Video invite sent";
                    _messageSentViewModel.RefreshData(
                        this.PatientDetailsViewModel.PatientNameAgeGender,
                        formattedParameters.Recipient.PatientContactDetails,
                        videoSessionData);
                    _messageSentViewModel.OwningWindow = OwningWindow;
                    this.ContentViewModel = _messageSentViewModel;
                });
            }
            catch (BuddyNonCriticalException)
            {
                // Non-critical exceptions go back to ExecuteSendMessageAsync unchanged, and its
                // catch clears the flags.
                throw;
            }
            catch (SendMessageException ex)
            {
                // Only a BadRequest status shows the user a dialog. Any other status is only
                // logged, and both paths fall through to clear the flags below.
                if (ex.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    ShowInviteNotSent();
                }
                else
                {
                    _logger.Error(ex,
                        $"class: {this.GetType().Name}, func: {nameof(this.ProceedSendMessageAsync)}");
                }

            }
            catch (UpdateDataException)
            {
                // A data update failure is reported with the same dialog and is not logged.
                ShowInviteNotSent();
            }
            catch (Exception ex)
            {
                _logger.Error(ex,
                    $"class: {this.GetType().Name}, func: {nameof(this.ProceedSendMessageAsync)}");
                // Unexpected errors are logged, then rethrown wrapped. ExecuteSendMessageAsync
                // swallows the wrapper and resets the flags.
                throw new SendMessageCommandException(ex.Message, ex);
            }

            // Reached after success or a handled failure. These assignments run on the worker
            // thread, not through the dispatcher.
            IsSending = false;
            IsLoading = false;
        }

        private void ShowInviteNotSent()
        {
            // BeginInvoke queues the dialog without waiting, so the worker thread goes on to clear
            // the flags straight away.
            _dispatchProvider.BeginInvoke(() => DialogHandler.DisplayErrorMessage(
                "Video invite",
                "The video invite could not be sent.",
                string.Empty,
                string.Empty,
                OwningWindow));
        }

        public override async Task InitializeAsync()
        {
            // Base initialization runs first so that the title set next is the one left in place.
            await base.InitializeAsync();
            this.WindowTitle = "Send video invite";
        }

        public async Task ExecuteSendMessageAsync()
        {
            try
            {
                if (!IsCheckingConnectSmsConsent)
                {
                    // The flags are set on the UI thread before any work starts, so the command's
                    // CanExecute check blocks repeat sends.
                    _dispatchProvider.Invoke(() =>
                    {
                        IsSending = true;
                        IsLoading = true;
                    });
                    var sendMessageParameters = new SendMessageParameters();
                    sendMessageParameters.PatientClinicalSystemId                    = CurrentPatient().ClinicalSystemId;
                    // If no patient is selected in the details source, this throws, and the catch
                    // below clears the flags without showing a dialog.
                    sendMessageParameters.PatientId                                  = PatientDetailsSource.SelectedPatientV2.id.ToString();
                    sendMessageParameters.Recipient                                  = this.PatientDetailsViewModel;
                    sendMessageParameters.PatientNameAgeGender                       = PatientDetailsViewModel.PatientNameAgeGender;

                    // Moves the repository call off the UI thread. Awaiting it brings any
                    // exception back here.
                    await Task.Run(() => ProceedSendMessageAsync(sendMessageParameters));
                }
            }
            catch (Exception)
            {
                // Every exception ends here with the flags cleared so the command can be used
                // again. Nothing is shown to the user at this level.
                IsSending = false;
                IsLoading = false;
            }
        }

        /// <summary>
        /// Fetches the video invite template before the input is initialized. Its two parts become
        /// the editable message and the fixed appendix, and both are also cached for reset.
        /// </summary>
        protected override async Task InitializeMessageInputAsync(talnoVikApi.SMSSettings smsSettings, talnoVikApi.EmailSettings emailSettings)
        {
            var response = await _videoRepository.GetVideoInviteTemplateAsync();
            _defaultMessageText = response.Editable;
            _defaultMessageAppendix = response.NonEditable;
            // CanAddDefaultTemplate stays false while the input is initialized and filled, and it
            // is set true only after the text and appendix are assigned.
            this.MessageInputViewModel.CanAddDefaultTemplate = false;
            MessageInputViewModel.Initialize(smsSettings, emailSettings);
            this.MessageInputViewModel.MessageText = _defaultMessageText;
            this.MessageInputViewModel.Appendix = _defaultMessageAppendix;
            this.MessageInputViewModel.CanAddDefaultTemplate = true;
        }

        /// <summary>
        /// Builds the request info from the current patient and the match flags carried in the
        /// parameters. The message type is always clinician-to-patient.
        /// </summary>
        protected override ProcessMessageRequestInfo GetProceedInfo(bool isConsentGiven, ISendMessageParams sendMessageParams, DateTime? messageTime = null)
        {
            var formattedParameters = (SendMessageParameters)sendMessageParams;
            // With a clinical system id, for example "A12", the result is OK with "A12" and the
            // clinical system name. Without one, the result is NO with the patient id as text and
            // an empty name.
            ClinicalSystemPatientIdResponse clinicalSystemPatientIdResponse = (this.CurrentPatient()?.ClinicalSystemId != null)
                                                                                                ? new ClinicalSystemPatientIdResponse(TordeNia.Common.CALL_RESULT.OK, this.CurrentPatient().ClinicalSystemId, BuddyState.ClinicalSystemName)
                                                                                                : new ClinicalSystemPatientIdResponse(TordeNia.Common.CALL_RESULT.NO, this.CurrentPatient().PatientId.ToString(), string.Empty);

            var request = new ProcessMessageRequestInfo();
            request.CurrentPatientId = clinicalSystemPatientIdResponse;
            request.IsConsentGiven = isConsentGiven;
            request.DoesPhoneNumberMatch = formattedParameters.DoesPhoneNumberMatch;
            request.DoesEmailMatch = formattedParameters.DoesEmailMatch;
            request.MessageType = TordeNia.Common.Enums.MessageType.ClinicianToPatient;
            // The optional message time is passed through unchanged to the base's out-of-hours
            // check.
            request.IsOutOfHours = IsMesageTimeOutOfHours(messageTime);
            return request;
        }

        /// <summary>
        /// Runs the base reset first, then puts back the cached template text and appendix with the
        /// same flag order as initialization.
        /// </summary>
        protected override async Task ResetAsync()
        {
            await base.ResetAsync();
            this.MessageInputViewModel.CanAddDefaultTemplate = false;
            this.MessageInputViewModel.MessageText = _defaultMessageText;
            this.MessageInputViewModel.Appendix = _defaultMessageAppendix;
            this.MessageInputViewModel.CanAddDefaultTemplate = true;
        }

        /// <summary>
        /// Uses the numeric id of the selected patient, the editable text only, and the base's
        /// custom mobile number.
        /// </summary>
        private CreateVideoSessionRequest CreateCreateVideoSessionRequest()
        {
            CreateVideoSessionRequest request = new CreateVideoSessionRequest();
            request.PatientId = PatientDetailsSource.SelectedPatientV2.id;
            request.Message = this.MessageInputViewModel.MessageText;
            request.CustomPatientPhoneNumber = CustomMobileNumber;

            return request;
        }

        /// <summary>
        /// ExecuteSendMessageAsync fills only the clinical system id, patient id, recipient and
        /// name line. The other properties, including both match flags read by GetProceedInfo, keep
        /// their defaults unless set elsewhere.
        /// </summary>
        public class SendMessageParameters : ISendMessageParams
        {
            public string PatientClinicalSystemId { get; set; }

            public string PatientId { get; set; }

            public IPatientDetailsViewModel Recipient { get; set; }

            public string CustomMobileNumber { get; set; }

            public string CustomEmailAddress { get; set; }

            public string PatientNameAgeGender { get; set; }

            public string MessageText { get; set; }

            public string MessageTextForPatientRecord { get; set; }

            public DateTime? ScheduledDateTime { get; set; }

            public string OptionalNote { get; set; }

            public string PqTemplateId { get; set; }

            public string TemplateId { get; set; }

            public bool HasAttachment { get; set; }

            public bool HasSelfbookLink { get; set; }

            public bool DoesPhoneNumberMatch { get; set; }

            public bool DoesEmailMatch { get; set; }
        }
    }
}
