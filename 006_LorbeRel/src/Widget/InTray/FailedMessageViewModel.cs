/*
 * Presents one failed outgoing message from the in-tray and offers four actions on it: toggle
 * done, retry, resend and swap patient. UpdateDetail fills the displayed fields, the retry and
 * resend permissions and the Messages collection from a Conversation. It also blocks on a
 * patient-details lookup whose result feeds the resend check. Each command's can-execute predicate
 * also writes the tooltip that explains why the button is enabled or disabled. Resend runs on a
 * thread-pool thread: it asks the user to select the patient in their clinical system, polls the
 * shared buddy state until that patient is current, and then publishes an event that opens the
 * matching messaging window. Flags such as IsRetrying, IsResending and _isDisabled stop the same
 * action from starting twice, and IsSwitchingPatient drives the busy state while the patient
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using TordeNia.Common.Patient;
using TordeNia.DataAccess.File;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.UserConfirmation;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.MessageDialogs;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.Patient;
using TordeNia.Widget.Views.ImageViewer;
using TordeNia.Widget.ViewModels;
using TordeNia.Widget.ViewModels.InTray;
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.InTray.FailedMessages;
using TordeNia.DataAccess.InTray.Triage;
using TordeNia.Widget.Maintenance;
using TordeNia.Widget.MyGPService.Repository;
using AttachmentViewModel = TordeNia.Widget.ViewModels.InTray.AttachmentViewModel;
using ConversationStatus = TordeNia.Widget.Common.Data.ConversationStatus;
using Conversation = TordeNia.Widget.Common.Data.Conversation;

namespace TordeNia.Widget.InTray.FailedMessages
{
   /// <summary>
   /// Several IConversationViewModel members are inert for failed messages: some do nothing, some
   /// throw NotSupportedException and some are plain auto-properties with no change notification.
   /// </summary>
   public class FailedMessageViewModel : ViewModelBase, IConversationViewModel
   {
      /// <summary>
      /// Re-entry guard for the swap-patient command, read by the UI through IsDisabled; it is set
      /// and cleared around each swap attempt.
      /// </summary>
      private bool _isDisabled;
      protected readonly ITimeProvider _timeProvider;
      private readonly IInTrayOrchestrator _orchestrator;

      private readonly IBuddyState _buddyState;
      private readonly IEventAggregator _eventAggregator;
      private readonly IBuddyLogger _logger;
      private readonly IImageViewerFactory _imageViewerFactory;
      private readonly ITordeNiaConnectRepository _tordeNiaConnectRepository;
      private readonly IUserConfirmationProvider _userConfirmationProvider;
      private readonly ILoggedInTokenProvider _tokenProvider;
      private readonly ISettingsManager _settingsManager;
      private const string ErrorText = "Sorry something went wrong saving to the record. Please contact support";
      private bool _isSparse;
      private string _title;
      private string _firstName;
      private string _lastName;
      private string _smsType;
      private string _patientName;
      private string _sender;
      private string _gateway;
      private string _description;
      private string _requestType;
      private string _patientNameAgeGender;
      private string _assignedTo;
      private DateTime _messageDateTime;
      private string _dateOfBirth;
      private const string _newLine = "\r\n";
      private readonly IDispatchProvider _dispatchProvider;
      /// <summary>
      /// Matches any run of two or more CR or LF characters, so that MessagePreview can collapse
      /// blank lines.
      /// </summary>
      private readonly Regex _lineBreakPattern = new Regex(@"[\r\n]{2,}");
      private bool _replyRequested;
      private int _pqTemplateId;
      private ConversationStatus _status;
      /// <summary>
      /// Filled by ReloadData from the patient-details lookup; CanExecuteResend reads only the
      /// patient's email address from it, through null-conditional access, so a missing result just
      /// fails that check.
      /// </summary>
      private GetCombinedPatientDataResult _combinedPatientData;
      private string _deliveryStatus;
      private DateTime? _deliveryTime;
      private string _nhsNumber;
      private string _patientGender;
      private bool _hasStatusChanges;
      private string _lastStatusChangedByName;
      private DateTime _lastStatusChangeTime;
      private string _swapPatientTooltip;
      private string _resendTooltip;
      private string _retryTooltip;
      private bool _isSelected;
      /// <summary>
      /// Carried from the loaded conversation into the standard ShowMessagingWindowEvent when a
      /// resend opens the messaging window.
      /// </summary>
      private ConversationSelfbook _selfbookDetails;
      private bool _isEditing;
      private bool _isRead;
      /// <summary>
      /// Holds the last swap-patient background task; nothing awaits it, so its exceptions are not
      /// observed here.
      /// </summary>
      private Task _backgroundTask;
      private bool _isSwitchingPatient;

      /// <summary>
      /// Only stores dependencies and wires commands; no data is loaded until UpdateDetail is
      /// called with a conversation.
      /// </summary>
      public FailedMessageViewModel(
         Func<IPatientDetailsSource, IPatientDetailsViewModel> patientDetailsViewModelFactory,
         ITimeProvider timeProvider,
         IInTrayOrchestrator orchestrator,
         IImageViewerFactory imageViewerFactory,
         ITordeNiaConnectRepository tordeNiaConnectRepository,
         IBuddyState buddyState,
         IEventAggregator eventAggregator,
         IBuddyLoggerFactory loggerFactory,
         IDispatchProvider dispatchProvider,
         IUserConfirmationProvider userConfirmationProvider,
         ILoggedInTokenProvider tokenProvider,
         ISettingsManager settingsManager)
      {
         Messages = new System.Collections.ObjectModel.ObservableCollection<IMessageViewModel>();
         _timeProvider = timeProvider;
         _orchestrator = orchestrator;
         _imageViewerFactory = imageViewerFactory;
         _tordeNiaConnectRepository = tordeNiaConnectRepository;
         _buddyState = buddyState;
         _eventAggregator = eventAggregator;
         // Log entries from this view model are written under the ConversationViewModel logger
         // category.
         _logger = loggerFactory.GetLoggerFor<ConversationViewModel>();
         _dispatchProvider = dispatchProvider;
         _userConfirmationProvider = userConfirmationProvider;
         _tokenProvider = tokenProvider;
         _settingsManager = settingsManager;
         // Each command wraps an async method in a lambda, so the command returns to the UI as
         // soon as the first await yields; re-entry is prevented by the flags the methods check,
         // not by the command itself.
         ToggleDoneStatusCommand = new RelayCommand(async _ =>
         {
            await ExecuteToggleDoneStatusCommandAsync();
         }
         );

         // RelayCommand calls CanExecuteRetry whenever it re-queries, and that predicate updates
         // RetryTooltip as a side effect; the same holds for resend and swap.
         RetryCommand = new RelayCommand(async _ =>
         {
            await ExecuteRetryCommandAsync();
         }, CanExecuteRetry);


         ResendCommand = new RelayCommand(async _ =>
         {
            await ExecuteResendAsync();
         }, CanExecuteResend);

         SwapPatientCommand = new RelayCommand(async _ =>
         {
            await ExecuteSwapPatientAsync();
         }, CanSwapPatient);         
      }

      public FailedMessageStatusFilter ConversationStatusFilter { get; set; }
      public ConversationFilter ConversationFilter { get; set; }

      public override Window OwningWindow
      {
         get => base.OwningWindow;
         set => base.OwningWindow = value;
      }

      public bool IsDisabled => _isDisabled;
      public FailedMessageStatusFilter FailedMessageStatusFilter { get; set; }
      public ICommand ToggleDoneStatusCommand { get; }
      public ICommand RetryCommand { get; }
      public ICommand ResendCommand { get; }
      public RelayCommand SwapPatientCommand { get; }

      /// <summary>
      /// Picks the message with the latest CreationTime and reports whether it carries any
      /// attachments; it returns false when Messages is empty.
      /// </summary>
      private bool GetHasPatientAttachments()
      {
         var lastMessage = Messages.OrderBy(m => m.CreationTime).LastOrDefault();

         return lastMessage != null && lastMessage.Attachments.Any();
      }

      public string PatientClinicalSystemId { get; private set; }
      public System.Collections.ObjectModel.ObservableCollection<IMessageViewModel> Messages { get; }
      public string ConversationId { get; set; }
      public string PatientId { get; set; }

      public string NhsNumber
      {
         get => _nhsNumber;
         set
         {
            // The equality guard skips the change notification when the same value is assigned;
            // setters such as IsSparse and FirstName notify on every assignment, even an unchanged
            // one.
            if (_nhsNumber == value)
            {
               return;
            }

            _nhsNumber = value;
            OnPropertyChanged(nameof(NhsNumber));
         }
      }

      public string PatientGender
      {
         get => _patientGender;
         set
         {
            if (_patientGender == value)
            {
               return;
            }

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

      /// <summary>
      /// Notifies on every assignment, including when the value does not change.
      /// </summary>
      public bool IsSparse
      {
         get => _isSparse;
         set
         {
            _isSparse = value;
            OnPropertyChanged(nameof(IsSparse));
         }
      }

      public string FirstName
      {
         get => _firstName;
         set
         {
            _firstName = value;
            OnPropertyChanged(nameof(FirstName));
         }
      }

      public string LastName
      {
         get => _lastName;
         set
         {
            _lastName = value;
            OnPropertyChanged(nameof(LastName));
         }
      }

      public string SMSType
      {
         get => _smsType;
         set
         {
            _smsType = value;
            OnPropertyChanged(nameof(SMSType));
         }
      }
      public string Gateway
      {
         get => _gateway;
         set
         {
            _gateway = value;
            OnPropertyChanged(nameof(Gateway));
         }
      }
      public string Sender
      {
         get => _sender;
         set
         {
            _sender = value;
            OnPropertyChanged(nameof(Sender));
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
            if (_messageDateTime == value)
            {
               return;
            }

            _messageDateTime = value;
            OnPropertyChanged(nameof(MessageDateTime));
         }
      }

      /// <summary>
      /// Recomputed on every read from Description, with no notification of its own. For example,
      /// "a\r\n\r\nb" becomes "a\r\nb", while a single "\n" is left as it is because the pattern
      /// needs at least two line-break characters.
      /// </summary>
      public string MessagePreview => Description == null ? null : _lineBreakPattern.Replace(Description, _newLine);

      /// <summary>
      /// Has no change notification; the value only matters when ShowMessagingWindow forwards it in
      /// the standard messaging event.
      /// </summary>
      public bool ReplyRequested
      {
         get => _replyRequested;
         set => _replyRequested = value;
      }

      public int PQTemplateId
      {
         get => _pqTemplateId;
         set => _pqTemplateId = value;
      }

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
            OnPropertyChanged(nameof(HasStatusChanges));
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
            OnPropertyChanged(nameof(LastStatusChangedByName));
         }
      }
      public DateTime LastStatusChangeTime
      {
         get => _lastStatusChangeTime;
         set
         {
            if (_lastStatusChangeTime == value)
            {
               return;
            }

            _lastStatusChangeTime = value;
            OnPropertyChanged(nameof(LastStatusChangeTime));
         }
      }

      /// <summary>
      /// The getter returns false whatever the setter stored in _isRead.
      /// </summary>
      public bool IsRead
      {
          get => false; 
          set => SetProperty(ref _isRead, value);
      }

      public string RecipientPhoneNumber { get; set; }
      public bool IsVideoCall { get; set; }

      /// <summary>
      /// The hard cast throws InvalidCastException for any IConversation that is not a
      /// Conversation. ReloadData must run before ShowMessagingWindow, because it fills Messages
      /// and the retry and resend flags.
      /// </summary>
      public void UpdateDetail(IConversation conversation)
      {
         var conv = (Conversation) conversation;

         ReloadData(conv);
         ReloadMetaData(conv);
      }

      public TordeNia.DataAccess.InTray.Triage.TriageFlagFilter Flagged { get; set; }
      public bool HasAttachments { get; set; }
      public string FlaggedText { get; set; }

      /// <summary>
      /// Has an empty body, so the ReloadMetaData calls in UpdateDetail and Refresh have no effect.
      /// </summary>
      private void ReloadMetaData(Conversation details)
      {     
      }

      /// <summary>
      /// Set only by ReloadData and read by the can-execute predicates; they raise no
      /// notifications, so the buttons update only when the commands re-query.
      /// </summary>
      public bool RetryAllowed { get; set; }
      public bool ResendAllowed { get; set; }
      public string RetryMessage { get; set; }
      public string ResendMessage { get; set; }

      /// <summary>
      /// Maps a Conversation onto this view model and rebuilds Messages. OwningWindow and PatientId
      /// must already be set, because they are handed to every message view model created here.
      /// </summary>
      private void ReloadData(Conversation details)
      {
         DateTime dateOfBirth = details.PatientDateOfBirth;
         DateOfBirth = dateOfBirth.ToString("dd-MMM-yyyy");
         PatientGender = details.PatientGender;
         // Blocks the calling thread on the patient lookup through .Result until it completes.
         _combinedPatientData = GetPatientInfo(details.PatientClinicalSystemId).Result;
         // Uses the PatientName already assigned, not a name from details. For example,
         // PatientName "Ann Lee", age 42 and gender "Female" give "Ann Lee (42y, F)"; an empty or
         // null gender puts a space in place of the letter.
         PatientNameAgeGender = string.Format(
            "{0} ({1}y, {2})",
            PatientName,
            details.PatientDateOfBirth.GetAgeAt(_timeProvider.Now),
            string.IsNullOrEmpty(details.PatientGender) ? ' ' : details.PatientGender[0]);

         PatientClinicalSystemId = details.PatientClinicalSystemId;
         // the address the message failed to reach: a resent clinician email goes to it again
         Title = RecipientPhoneNumber;
         // Becomes true as soon as the conversation's status change log has at least one entry.
         HasStatusChanges = details.StatusChangeLog.Any();
         _selfbookDetails = details.Selfbook;
         ResendAllowed = details.ResendAllowed;
         ResendMessage = details.ResendMessage;
         // The retry permission and its tooltip text come from the conversation's Reset fields.
         RetryAllowed = details.ResetAllowed;
         RetryMessage = details.ResetMessage;
         // Clearing first means a reload replaces the list instead of appending to it; each
         // message view model is built by ConversationViewModel's shared factory.
         Messages.Clear();
         foreach (var message in details.Messages)
         {
            Messages.Add(ConversationViewModel.CreateMessageViewModel(message, _orchestrator, _imageViewerFactory, OwningWindow, PatientId));
         }
      }
      public ObservableCollection<IAttachmentViewModel> Attachments { get; set; }
      public ObservableCollection<AttachmentViewModel> Files { get; set; }
      public void SetMessagePreview(string fullText) { }

      /// <summary>
      /// Contains no await, so the repository call runs synchronously and the result is returned as
      /// an already completed task; it uses the logged-in user's token.
      /// </summary>
      private async Task<GetCombinedPatientDataResult> GetPatientInfo(string patientNumber)
      {
         return _tordeNiaConnectRepository.GetCombinedPatientInfo(_tokenProvider.LoggedInToken, patientNumber);
      }

      /// <summary>
      /// Input is turned off during the toggle and turned back on in finally. A failure is logged
      /// and shown with a fixed error number instead of being rethrown.
      /// </summary>
      private async Task UpdateConversationStatusAsync()
      {
         IsInputEnabled = false;
         try
         {
            await _orchestrator.ToggleFailedMessageStatusAsync(ConversationId);
         }
         catch (Exception ex)
         {
            _logger.Error(ex, "Error while updating conversation status", nameof(UpdateConversationStatusAsync));
            ShowError(10009, ex);
         }
         finally
         {
            IsInputEnabled = true;
            // The event is published from finally, so listeners hear about a status change even
            // when the toggle threw.
            _eventAggregator.Publish(new ConversationStatusChangedEvent(this));
         }
      }

      /// <summary>
      /// Reloads this message by its outgoing id and reports failures to the user; unlike
      /// RefreshMetadata, it catches exceptions.
      /// </summary>
      private async Task Refresh()
      {
         try
         {
            Conversation conversation = await _orchestrator.GetConversationDetailByOutgoingIdAsync(ConversationId);
            ReloadData(conversation);
            ReloadMetaData(conversation);
         }
         catch (Exception ex)
         {
            _logger.Error(ex, "Error while solving conversation", nameof(Refresh));
            ShowError(10010, ex);
         }
      }

      /// <summary>
      /// Lets any exception from the reload reach the caller.
      /// </summary>
      private async Task RefreshMetadata()
      {
         Conversation conversation = await _orchestrator.GetConversationDetailByOutgoingIdAsync(ConversationId);
         ReloadData(conversation);
      }

      /// <summary>
      /// The full exception text, or an empty string when ex is null, goes in the dialog's detail
      /// area; errorNo separates call sites that otherwise show the same message.
      /// </summary>
      private void ShowError(int errorNo, Exception ex)
      {
         string caption = "TordeNia";
         var message = "Sorry, something went wrong. Please report this error.";
         string exceptionAllText = ex?.ToString() ?? string.Empty;
               
         DialogHandler.DisplayErrorMessage(
            caption,
            message,
            exceptionAllText,
            "Error number: ",
            errorNo.ToString(),
            OwningWindow);
      }

      /// <summary>
      /// Always reports error number 10000 and calls ToString on ex, so it needs a non-null
      /// exception.
      /// </summary>
      private void ShowBuddyErrorMessage(Exception ex)
      {
         string caption = "TordeNia";

         string messageToDisplay =
            "Sorry, something went wrong connecting to the service. Please contact ZalneRel if this problem is unresolved.";
         string error = ex.ToString();
         var errorText = "Error number: ";
         int errorNo = 10000;

         DialogHandler.DisplayErrorMessage(caption, messageToDisplay, error, errorText, errorNo.ToString(), OwningWindow);
      }

      private async Task ExecuteToggleDoneStatusCommandAsync()
      {
         await UpdateConversationStatusAsync();
      }

      /// <summary>
      /// IsRetrying guards against a second concurrent retry. Every failure path resets it and
      /// raises a notification, but after a fully successful retry and toggle it stays true.
      /// </summary>
      private async Task ExecuteRetryCommandAsync()
      {
         if (IsRetrying)
         {
            return;
         }

         IsRetrying = true;
         OnPropertyChanged(nameof(IsRetrying));

         try
         {
            RetryFailedMessageResult result = await _orchestrator.RetryFailedMessageAsync(ConversationId);

            // A successful retry then toggles the message's failed status; the status-changed
            // event is published only when that toggle succeeds.
            if (result.Succeeded)
            {
               ToggleFailedMessageResult ToggleFailedMessageResult = await _orchestrator.ToggleFailedMessageStatusAsync(
                   this.ConversationId);
               if (ToggleFailedMessageResult.Succeeded)
               {
                    _eventAggregator.Publish(new ConversationStatusChangedEvent(this));
               }
               else
               {
                  DialogHandler.DisplayErrorMessage("TordeNia", "ToggleFailedMessageAsync", string.Empty, "571", OwningWindow);
                  IsRetrying = false;
                  OnPropertyChanged(nameof(IsRetrying));
               }
            }
            else if (!string.IsNullOrEmpty(result.ErrorCode))
            {
               // A failed retry with an error code shows a different code in the dialog from a
               // failed retry without one; the error code itself is not displayed.
               DialogHandler.DisplayErrorMessage("TordeNia", "RetryFailedMessageAsync", string.Empty, "569", OwningWindow);
               IsRetrying = false;
               OnPropertyChanged(nameof(IsRetrying));
            }
            else
            {
               DialogHandler.DisplayErrorMessage("TordeNia", "RetryFailedMessageAsync", string.Empty, "571", OwningWindow);
               IsRetrying = false;
               OnPropertyChanged(nameof(IsRetrying));
            }
         }
         catch (Exception)
         {
            // Exceptions from either orchestrator call end up here and are shown only as the
            // generic retry error; the exception is neither logged nor shown.
            DialogHandler.DisplayErrorMessage("TordeNia", "RetryFailedMessageAsync", string.Empty, "571", OwningWindow);
            IsRetrying = false;
            OnPropertyChanged(nameof(IsRetrying));
         }
      }

      /// <summary>
      /// _isDisabled prevents overlapping swaps. The dispatcher call sets the busy flag on the UI
      /// thread before the background work starts.
      /// </summary>
      private async Task ExecuteSwapPatientAsync()
      {
         if (_isDisabled)
         {
            return;
         }
         _isDisabled = true;
         this.OnPropertyChanged(nameof(SwapPatientCommand));
         
            try
         {

            _dispatchProvider.Invoke(() => IsSwitchingPatient = true);

         // SwitchPatient runs on the thread pool, and the busy flag is cleared through the
         // dispatcher once it returns. The task is not awaited, so the finally block runs as soon
         // as the task has been scheduled.
         _backgroundTask = Task.Run(() =>
         {
            SwitchPatient();
            _dispatchProvider.Invoke(() => IsSwitchingPatient = false);
         } );
         }
         catch (Exception ex)
         {
            _dispatchProvider.Invoke(() => IsSwitchingPatient = false);
         }
         finally
         {
            // Clears the guard and re-raises notification on the command property so the view can
            // re-evaluate it.
            if (_isDisabled)
            {
               _isDisabled = false;
               OnPropertyChanged(nameof(SwapPatientCommand));
            }
         }
      }

      /// <summary>
      /// Starts Resend on the thread pool and returns at once; the caller never sees Resend's
      /// outcome or its exceptions.
      /// </summary>
      private async Task ExecuteResendAsync()
      {
         Task resendTask = Task.Run(() => Resend());
      }

      /// <summary>
      /// Runs on a background thread. IsResending stops a second resend while one is in progress,
      /// and the finally block always clears both the busy and resend flags.
      /// </summary>
      private async Task Resend()
      {
         if (IsResending)
         {
            return;
         }

         IsResending = true;
         OnPropertyChanged(nameof(IsResending));
         try
         {
            IsSwitchingPatient = true;
            // Prompts the user, through the dispatcher, to select the patient when a different one
            // is current; the prompt is not awaited, so the loop below polls for the selection.
            SwitchPatient();
            int maxWaitMilliseconds = 10000;
            int waitedMilliseconds = 0;
            bool timedOut = false;
            bool patientSelected = false;
            // Polls every 500 ms. If CurrentPatient is null at the start or becomes null while
            // waiting, the loop ends with patientSelected false, and no window opens and no
            // timeout prompt appears.
            while (_buddyState.CurrentPatient != null)
            {
               if (_buddyState.CurrentPatient.PatientId == this.PatientId)
               {
                  patientSelected = true;
               }

               if (patientSelected)
               {
                  break;
               }

               // With 500 ms steps, the check is first true after 20 sleeps, when
               // waitedMilliseconds reaches 10000. The user then gets a prompt and the loop ends
               // without opening the window.
               if (waitedMilliseconds >= maxWaitMilliseconds)
               {
                  timedOut = true;
                  _dispatchProvider.Invoke(() => _userConfirmationProvider.ConfirmAsync(
                     this,
                     "The patient could not be selected in your clinical system. Please select them and try again.",
                     "Select patient"));
                  break;
               }

               waitedMilliseconds += 500;
               Thread.Sleep(500);
            }

            // The messaging window is opened on the UI thread only after the matching patient was
            // seen current.
            if (patientSelected && !timedOut)
            {
               _dispatchProvider.Invoke(ShowMessagingWindow);
            }
         }
         catch (Exception ex)
         {
            ShowBuddyErrorMessage(ex);
         }
         finally
         {
            IsSwitchingPatient = false;
            IsResending = false;
            OnPropertyChanged(nameof(IsResending));
         }
      }

      /// <summary>
      /// Chooses which window event to publish: a SMSType of exactly "ClinicianEmail" wins over
      /// IsVideoCall, and everything else gets the standard messaging window. Each branch passes
      /// Messages.First(), so at least one message must be loaded, or First throws.
      /// </summary>
      private void ShowMessagingWindow()
      {
         DateTime messageDateTime;
         if (string.Equals(SMSType, "ClinicianEmail"))
         {
            messageDateTime = MessageDateTime;
            // The clinician-email event is the only one that carries Title, which ReloadData
            // copied from RecipientPhoneNumber.
            _eventAggregator.Publish(new ShowClinicianEmailWindowEvent(
               this,
               PatientId,
               Messages.First().MessageText,
               ConversationId,
               messageDateTime.ToString(),
               Title));
            return;
         }

         if (IsVideoCall)
         {
            // The video event carries the same patient, text, id and time as the others but no
            // reply, template or self-book details.
            messageDateTime = MessageDateTime;
            _eventAggregator.Publish(new ShowVideoMessagingWindowEvent(
               this,
               PatientId,
               Messages.First().MessageText,
               ConversationId,
               messageDateTime.ToString()));
            return;
         }

         messageDateTime = MessageDateTime;
         // Only the standard messaging event carries ReplyRequested, PQTemplateId and the
         // self-book details from the last reload.
         _eventAggregator.Publish(new ShowMessagingWindowEvent(
            this,
            PatientId,
            Messages.First().MessageText,
            ConversationId,
            messageDateTime.ToString(),
            ReplyRequested,
            PQTemplateId,
            _selfbookDetails));
      }

      /// <summary>
      /// After SetProperty, the setter also raises the notification explicitly; the predicates
      /// assign these tooltips each time a command is re-queried.
      /// </summary>
      public string SwapPatientTooltip
      {
         get => _swapPatientTooltip;
         set
         {
            SetProperty(ref _swapPatientTooltip, value);
            OnPropertyChanged(nameof(SwapPatientTooltip));
         }
      }

      public string ResendTooltip
      {
         get => _resendTooltip;
         set
         {
            SetProperty(ref _resendTooltip, value);
            OnPropertyChanged(nameof(ResendTooltip));
         }
      }

      public string RetryTooltip
      {
         get => _retryTooltip;
         set
         {
            SetProperty(ref _retryTooltip, value);
            OnPropertyChanged(nameof(RetryTooltip));
         }
      }

      /// <summary>
      /// Plain auto-properties: every writer raises OnPropertyChanged itself after changing them.
      /// </summary>
      public bool IsRetrying { get; set; }
      public bool IsResending { get; set; }

      /// <summary>
      /// Disabled when no patient is current or when the current patient already matches this
      /// message's PatientId; the tooltip states which case applies.
      /// </summary>
      private bool CanSwapPatient(object arg)
      {
         if (_buddyState.CurrentPatient == null)
         {
            this.SwapPatientTooltip = "Please select a patient";
            return false;
         }

         if (_buddyState.CurrentPatient != null)
         {
            if (_buddyState.CurrentPatient.PatientId == this.PatientId)
            {
               this.SwapPatientTooltip = "This patient is already selected";
               return false;
            }
         }

         this.SwapPatientTooltip = "Swap to the patient in this message.";

         return true;
      }

      /// <summary>
      /// Checks run in a fixed order, and the first failing one sets the tooltip and returns false.
      /// The practice info is fetched again on each evaluation, and a current patient is required
      /// last, because Resend waits for a patient switch.
      /// </summary>
      private bool CanExecuteResend(object arg)
      {
         var tordeNiaPracticeInfo = _tordeNiaConnectRepository.GetPracticeInfo(_tokenProvider.LoggedInToken);

         if (string.Equals(SMSType, "ClinicianEmail"))
         {
            if (!tordeNiaPracticeInfo.EnableNHSMail)
            {
               this.ResendTooltip = "Unable to check your settings, please try again later";
               return false;
            }
         }

         if (!ResendAllowed)
         {
            this.ResendTooltip = "Unable to check your settings, please try again later";
               return false;
         }

         if (!tordeNiaPracticeInfo.IsSMSActivated)
         {
            this.ResendTooltip = "Unable to check your settings, please try again later";
            return false;
         }

         // For the "Email" gateway with the NHS mail flag off, resend is blocked only when both
         // the recipient number and the patient's email address from the lookup are empty.
         if (string.Equals(Gateway, "Email"))
         {
            if (!tordeNiaPracticeInfo.EnableNHSMail)
            {
               if (string.IsNullOrEmpty(RecipientPhoneNumber))
               {
                  if (string.IsNullOrEmpty(_combinedPatientData?.PatientCommunicationDetails?.EmailAddress))
                  {
                     this.ResendTooltip = "Unable to check your settings, please try again later";
                     return false;
                  }
               }
            }
         }

         if (!ResendAllowed)
         {
            this.ResendTooltip = ResendMessage;
            return false;
         }

         // Only a current patient is needed here; it does not have to be this message's patient,
         // because Resend asks the user to switch.
         if (_buddyState.CurrentPatient == null)
         {
            this.ResendTooltip = "Please select a patient";
            return false;
         }

         this.ResendTooltip = "Resend your message";
         return true;
      }

      /// <summary>
      /// Follows the same order as CanExecuteResend, except that the "Email" gateway is blocked
      /// outright when the NHS mail flag is off and no patient needs to be selected. RetryAllowed
      /// is checked last, and its server-provided RetryMessage becomes the tooltip.
      /// </summary>
      private bool CanExecuteRetry(object arg)
      {
         var tordeNiaPracticeInfo = _tordeNiaConnectRepository.GetPracticeInfo(_tokenProvider.LoggedInToken);
         if (string.Equals(SMSType, "ClinicianEmail"))
         {
            if (!tordeNiaPracticeInfo.EnableNHSMail)
            {
                  this.RetryTooltip = "Unable to check your settings, please try again later";
                  return false;
            }
         }

         if (!tordeNiaPracticeInfo.IsSMSActivated)
         {
            this.RetryTooltip = "Unable to check your settings, please try again later";
                return false;
         }
         
         if (string.Equals(Gateway, "Email"))
         {
            if (!tordeNiaPracticeInfo.EnableNHSMail)
            {
               this.RetryTooltip = "Unable to check your settings, please try again later";
               return false;
            }
         }

         if (!RetryAllowed)
         {
            this.RetryTooltip = RetryMessage;
            return false;
         }

         this.RetryTooltip = "Retry sending your message";

         return true;
      }

      /// <summary>
      /// Compares the current patient with PatientId, where a null current patient counts as not
      /// selected. It sets the busy flag on the UI thread and, when needed, shows the selection
      /// prompt; it does not wait for the user or for the switch.
      /// </summary>
      private void SwitchPatient()
      {
         bool isAlreadySelectedPatient = _buddyState.CurrentPatient?.PatientId == this.PatientId;
         _dispatchProvider.Invoke(()=>
         IsSwitchingPatient = true);
         if (!isAlreadySelectedPatient)
         {
            _dispatchProvider.Invoke(()=>_userConfirmationProvider.ConfirmAsync(
               this,
               "Please select this patient in your clinical system to continue.",
               "Select patient"));
         }
      }

      /// <summary>
      /// After SetProperty, the setter also raises the notification explicitly. Some callers set it
      /// through the dispatcher and Resend sets it directly from its background thread.
      /// </summary>
      public bool IsSwitchingPatient
      {
         get => _isSwitchingPatient;
         set
         {
            SetProperty(ref _isSwitchingPatient, value);
            OnPropertyChanged(nameof(IsSwitchingPatient));
         }
      }
      
      /// <summary>
      /// PQ filing status does not apply to a failed message, so this always throws.
      /// </summary>
      public void SetPqFilingStatus(TordeNia.Widget.Common.Data.MessageFilingStatus status)
      {
         throw new NotSupportedException();
      }

      /// <summary>
      /// Does nothing for failed messages.
      /// </summary>
      public void RefreshClinicalSystemState()
      {            
      }

      /// <summary>
      /// Message filing is not available on a failed message, so this always throws.
      /// </summary>
      public void SetMessageFilingStatus(ConversationMessage message)
      {
         throw new NotSupportedException();
      }
   }
}
