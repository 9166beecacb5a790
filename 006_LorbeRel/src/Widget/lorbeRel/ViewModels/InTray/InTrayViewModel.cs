/*
 * Backs the in-tray view: it loads pages of conversations from the orchestrator into an observable
 * list, tracks the selected conversation and loads its detail, and runs the close, re-open,
 * add-to-patient-record and attachment actions. Long-running work goes through the orchestrator,
 * and results that touch bound state are mostly marshalled back through the dispatch provider's
 * TryInvoke. IsUpdatingConversation is raised for the length of each orchestrator call and lowered
 * in a finally block. The status filter and the date/patient filter decide which orchestrator
 * query fills the list, and changing either one reloads it. Event-aggregator events and the
 * in-tray observer feed patient changes, filing-status changes and the new-conversation banner
 * into the same state.
 */
using TordeNia.DataAccess.InTray;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.ClinicalSystems.Events;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.MessageDialogs;
using TordeNia.Widget.ViewModels.ImageViewer;
using TordeNia.Widget.Views.ImageViewer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TordeNia.Widget.ViewModels.InTray
{
    public partial class InTrayViewModel : ViewModelBase, IInTrayViewModel
    {
        /// <summary>
        /// Extensions are stored lowercase and without the leading dot; IsImage adds the dot before
        /// matching.
        /// </summary>
        private static readonly string[] SupportedImageExtensions = { "jpg", "jpeg", "png", "tif", "tiff", "bmp" };

        private readonly IBuddyState _buddyState;
        private readonly IDispatchProvider _dispatchProvider;
        private readonly IInTrayOrchestrator _orchestrator;
        private readonly IImageViewerFactory _imageViewerFactory;
        private readonly IConversationViewModelFactory _conversationViewModelFactory;
        private readonly IMessageViewModelToSourceMapperFactory _sourceMapperFactory;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IInTrayObserver _inTrayObserver;
        /// <summary>
        /// Backing field for SelectedConversation; the setter keeps the PropertyChanged
        /// subscription and the IsSelected flag tied to whichever conversation this field holds.
        /// </summary>
        private IInTrayConversationViewModel _selectedConversation;
        private ConversationFilter _messageFilter = ConversationFilter.Date;
        private ConversationStatusFilter _conversationStatusFilter = ConversationStatusFilter.CurrentConversations;
        private bool _isUpdatingConversation;
        /// <summary>
        /// Null or empty here makes PopUpText report "Loading...", so clearing it resets the pop-up
        /// to its default text.
        /// </summary>
        private string _popUpText;
        private bool _shouldIncludeAttachments = true;
        private bool _areMoreConversationsAvailable;
        private bool _areNewConversationsAvailable;
        private readonly IBuddyLogger _logger;
        private bool _canAddMessageToPatientRecord;

        public InTrayViewModel(IBuddyState buddyState,
            IDispatchProvider dispatchProvider,
            IInTrayOrchestrator orchestrator,
            IImageViewerFactory imageViewerFactory,
            IMessageViewModelToSourceMapperFactory sourceMapperFactory,
            IConversationViewModelFactory conversationViewModelFactory,
            IBuddyLoggerFactory loggerFactory,
            IEventAggregator eventAggregator,
            ISettingsProvider settingsProvider,
            IInTrayObserver inTrayObserver)
        {
            Conversations = new ObservableCollection<IInTrayConversationViewModel>();

            _logger = loggerFactory.GetLoggerFor<InTrayViewModel>();
            _logger.LogMethodEntry();

            _buddyState = buddyState;
            _dispatchProvider = dispatchProvider;
            _orchestrator = orchestrator;
            _imageViewerFactory = imageViewerFactory;
            _sourceMapperFactory = sourceMapperFactory;
            _conversationViewModelFactory = conversationViewModelFactory;
            _eventAggregator = eventAggregator;
            _settingsProvider = settingsProvider;
            _inTrayObserver = inTrayObserver;

            // These handlers stay registered until CleanUp is called.
            _eventAggregator.Subscribe<CurrentPatientChangedEvent>(this, OnCurrentPatientChanged);
            _eventAggregator.Subscribe<ClinicalSystemRunningStateChangedEvent>(this, OnClinicalSystemRunningStateChanged);
            _eventAggregator.Subscribe<MessageFilingStatusChangedEvent>(this, OnMessageFilingStatusChanged);

            // Close runs asynchronously because it may fetch another page after the status change;
            // the CanExecute delegates read IsBusyConversation and the selected conversation's
            // status.
            CloseConversationCommand = new CommandHandler(async () => { await ExecuteCloseConversationCommandAsync(); }, CanExecuteCloseConversationCommand);
            ReOpenConversationCommand = new CommandHandler(ExecuteReOpenConversationCommand, CanExecuteReOpenConversationCommand);
            AddMessageToPatientRecordCommand = new RelayCommand(ExecuteAddToMessagePatientRecordCommand, CanExecuteAddToMessagePatientRecordCommand);
            GetMoreConversationsCommand = new RelayCommand(ExecuteGetMoreConversationsCommand, CanExecuteGetMoreConversationsCommand);
            RefreshConversationsCommand = new RelayCommand(async (_) => { await RefreshConversationListAsync(); });

            // The first load starts here and is not awaited; callers that need the list populated
            // can await Initialization.
            Initialization = InitializeAsync();

            _logger.LogMethodExit();
        }

        public ObservableCollection<IInTrayConversationViewModel> Conversations { get; }

        public Task Initialization { get; }

        private async Task InitializeAsync()
        {
            _messageFilter = ConversationFilter.Date;
            // Filters are reset through the fields, not the properties, so no extra refresh starts
            // on top of the one awaited below.
            _conversationStatusFilter = ConversationStatusFilter.CurrentConversations;

            await RefreshConversationListAsync();

            SetViewState();

            // The observer handler is attached only after the first refresh, so the
            // new-conversations flag is computed against a loaded list.
            _inTrayObserver.MyLastOpenConversationChanged += InTrayObserver_MyLastOpenConversationChanged;

            _logger.LogVerbose("In tray initialised.");
        }

        public IInTrayConversationViewModel SelectedConversation
        {
            get { return _selectedConversation; }
            set
            {
                if (_selectedConversation == value)
                {
                    return;
                }

                // The outgoing conversation is unmarked and unhooked first, so that it no longer
                // drives this view model's visibility properties.
                if (_selectedConversation != null)
                {
                    _selectedConversation.IsSelected = false;
                    _selectedConversation.PropertyChanged -= SelectedConversation_PropertyChanged;
                }

                _selectedConversation = value;

                if (_selectedConversation != null)
                {
                    _selectedConversation.IsSelected = true;
                    _selectedConversation.PropertyChanged += SelectedConversation_PropertyChanged;
                }

                OnPropertyChanged(nameof(SelectedConversation));
                // Both visibility properties depend on the selected conversation, so they are
                // re-raised whenever it changes.
                OnPropertyChanged(nameof(IsIncludeAttachmentsVisible));
                OnPropertyChanged(nameof(IsAddMessageToPatientRecordVisible));
                // The detail load is started and not awaited; a failure ends up in the discarded
                // task after the error dialog has been shown.
                _ = UpdateSelectedConversationAsync();
            }
        }

        /// <summary>
        /// Keeps the visibility properties in step with the selected conversation: a change in
        /// IsLoading affects both, and a change in Status affects only the add-to-record
        /// visibility.
        /// </summary>
        private void SelectedConversation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, nameof(IInTrayConversationViewModel.IsLoading)))
            {
                OnPropertyChanged(nameof(IsIncludeAttachmentsVisible));
                OnPropertyChanged(nameof(IsAddMessageToPatientRecordVisible));
            }
            else if (string.Equals(e.PropertyName, nameof(IInTrayConversationViewModel.Status)))
            {
                OnPropertyChanged(nameof(IsAddMessageToPatientRecordVisible));
            }
        }

        private async Task UpdateSelectedConversationAsync()
        {
            // Skips the load when the selection was cleared or the conversation has not been
            // marked as selected.
            if (_selectedConversation != null && _selectedConversation.IsSelected)
            {
                await UpdateSelectedConversationAsync(_selectedConversation.ConversationId);
            }
        }

        private async Task UpdateSelectedConversationAsync(string conversationId)
        {
            if (SelectedConversation == null)
            {
                return;
            }

            IsBusyConversation = true;
            // The conversation is captured before the await, so the fetched detail is applied to
            // the conversation it was requested for, even if the selection changes meanwhile.
            var selectedConversation = _selectedConversation;

            Common.Data.Conversation conversation;

            try
            {
                conversation = await GetConversationDetailAsync(conversationId);
            }
            catch
            {
                IsBusyConversation = false;
                throw;
            }

            // Runs through the dispatcher because it mutates a bound view model;
            // CommandManager.InvalidateRequerySuggested then makes WPF re-check the close and
            // re-open CanExecute delegates, which depend on the busy flag and the status.
            void updateConversation()
            {
                IsBusyConversation = false;
                selectedConversation.Update(conversation);
                selectedConversation.AreMessagesShown = true;

                SetViewState();
                CommandManager.InvalidateRequerySuggested();
            }

            _dispatchProvider.TryInvoke(updateConversation);
        }

        /// <summary>
        /// Wraps the orchestrator call with the updating flag; only GetConversationDetailException
        /// shows a dialog here, and it is rethrown to the caller afterwards.
        /// </summary>
        private async Task<Common.Data.Conversation> GetConversationDetailAsync(string conversationId)
        {
            IsUpdatingConversation = true;

            try
            {
                var result = await _orchestrator.GetConversationDetailAsync(conversationId);
                return result;
            }
            catch (GetConversationDetailException ex)
            {
                var errorMessage = new BuddyErrorMessage(ex.ErrorNo);
                var errorNo = ex.ErrorNo;

                // The dialog shows the error number taken from the exception both as the header
                // lookup key and as the error code text.
                MessageDisplayUtility.ShowMessage("Conversation Detail", errorMessage.MessageHeader, ex.Message ?? string.Empty, string.Empty, errorNo.ToString(), _eventAggregator);

                throw;
            }
            finally
            {
                IsUpdatingConversation = false;
            }
        }

        public bool IsUpdatingConversation
        {
            get { return _isUpdatingConversation; }
            private set
            {
                if (_isUpdatingConversation == value)
                {
                    return;
                }

                _isUpdatingConversation = value;
                OnPropertyChanged(nameof(IsUpdatingConversation));
            }
        }

        /// <summary>
        /// The setter also forces a command requery, because AddMessageToPatientRecordCommand's
        /// CanExecute returns this value.
        /// </summary>
        public bool CanAddMessageToPatientRecord
        {
            get { return _canAddMessageToPatientRecord; }
            set
            {
                if (_canAddMessageToPatientRecord == value)
                {
                    return;
                }

                _canAddMessageToPatientRecord = value;
                OnPropertyChanged(nameof(CanAddMessageToPatientRecord));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public string PopUpText
        {
            get
            {
                // Example: after OrchestrateAddToPatientRecordAsync sets the text to null in its
                // finally block, the getter returns "Loading..." again.
                return string.IsNullOrEmpty(_popUpText) ? "Loading..." : _popUpText;
            }
            private set
            {
                if (string.Equals(_popUpText, value))
                {
                    return;
                }

                _popUpText = value;
                OnPropertyChanged(nameof(PopUpText));
            }
        }

        public bool ShouldIncludeAttachments
        {
            get { return _shouldIncludeAttachments; }
            set
            {
                if (_shouldIncludeAttachments == value)
                {
                    return;
                }

                _shouldIncludeAttachments = value;
                OnPropertyChanged(nameof(ShouldIncludeAttachments));
            }
        }

        public ConversationStatusFilter ConversationStatusFilter
        {
            get { return _conversationStatusFilter; }
            // Changing the status filter reloads the list from the orchestrator without awaiting
            // it, and re-raises the visibility properties, which depend on the filter.
            set
            {
                if (_conversationStatusFilter == value)
                {
                    return;
                }

                _conversationStatusFilter = value;
                OnPropertyChanged(nameof(ConversationStatusFilter));
                OnPropertyChanged(nameof(IsIncludeAttachmentsVisible));
                OnPropertyChanged(nameof(IsAddMessageToPatientRecordVisible));
                _ = RefreshConversationListAsync();
            }
        }
        public ConversationFilter MessageFilter
        {
            get { return _messageFilter; }
            set
            {
                // Switching between the date and patient filters reloads the list, which picks the
                // matching orchestrator query in GetConversationsAsync.
                if (_messageFilter != value)
                {
                    _messageFilter = value;
                    OnPropertyChanged(nameof(MessageFilter));
                    _ = RefreshConversationListAsync();
                }
            }
        }

        /// <summary>
        /// Not assigned anywhere in this file; ExecuteCloseConversationCommandAsync reads it to
        /// decide whether to fetch another page.
        /// </summary>
        public bool AreMoreConversationsAvailable
        {
            get
            {
                return _areMoreConversationsAvailable;
            }
            set
            {
                if (_areMoreConversationsAvailable == value)
                {
                    return;
                }

                _areMoreConversationsAvailable = value;
                OnPropertyChanged(nameof(AreMoreConversationsAvailable));
            }
        }

        public bool AreNewConversationsAvailable
        {
            get
            {
                return _areNewConversationsAvailable;
            }
            private set
            {
                // Uses the base class SetProperty helper in place of the hand-written equality
                // check that the other setters use.
                SetProperty(ref _areNewConversationsAvailable, value);
            }
        }

        /// <summary>
        /// The conditional operator binds more loosely than ||, so this reads (Current or Closed) ?
        /// Status == Fail : false; under AllConversations it is false, and with no selection the
        /// null status never equals Fail.
        /// </summary>
        public bool IsAddMessageToPatientRecordVisible => ConversationStatusFilter == ConversationStatusFilter.CurrentConversations
            || ConversationStatusFilter == ConversationStatusFilter.ClosedConversations
            ? SelectedConversation?.Status == ConversationStatus.Fail : false;

        public bool IsIncludeAttachmentsVisible
        {
            get
            {
                if (!IsBusyConversation && SelectedConversation != null)
                {
                    // Visible only when a selected conversation is loaded and its Attachments flag
                    // is set.
                    return SelectedConversation.Attachments;
                }

                return false;
            }
        }

        public ICommand CloseConversationCommand { get; }
        public ICommand ReOpenConversationCommand { get; }
        public ICommand AddMessageToPatientRecordCommand { get; }
        public ICommand GetMoreConversationsCommand { get; }

        public ICommand RefreshConversationsCommand { get; }
        /// <summary>
        /// Close is allowed only when no detail load is in progress and the selected conversation
        /// is not already Deleted; re-open uses the opposite status test.
        /// </summary>
        private bool CanExecuteCloseConversationCommand()
        {
            if (!IsBusyConversation && SelectedConversation != null)
            {
                return SelectedConversation.Status != ConversationStatus.Deleted;
            }

            return false;
        }

        private async Task ExecuteCloseConversationCommandAsync()
        {
            await UpdateConversationStatusAsync(ConversationStatus.Deleted);

            // Closing removes the conversation from a current-only list, so the page is refilled.
            // Example: with a page size of 20, closing one of 20 leaves 19, and the next page is
            // appended if more are available.
            if (AreMoreConversationsAvailable && Conversations.Count < _settingsProvider.ConversationsPageSize)
            {
                await GetMoreConversationsAsync();
            }
        }

        private bool CanExecuteReOpenConversationCommand()
        {
            if (!IsBusyConversation && SelectedConversation != null)
            {
                return SelectedConversation.Status == ConversationStatus.Deleted;
            }

            return false;
        }

        /// <summary>
        /// Status Ok is sent; under the closed filter ApplyStatusFilter then removes the re-opened
        /// conversation from the list.
        /// </summary>
        private void ExecuteReOpenConversationCommand()
        {
            _ = UpdateConversationStatusAsync(ConversationStatus.Ok);
        }

        private bool CanExecuteAddToMessagePatientRecordCommand(object arg)
        {
            return CanAddMessageToPatientRecord;
        }

        /// <summary>
        /// Builds the request on the calling thread and then hands the orchestration to the thread
        /// pool, so every UI update that follows goes through the dispatcher. An argument that is
        /// not a string becomes null in the request.
        /// </summary>
        private void ExecuteAddToMessagePatientRecordCommand(object arg)
        {
            IsUpdatingConversation = true;
            var conversation = SelectedConversation;

            var request = new PatientRecordMessageUpdateRequest(
                conversation.PatientId,
                conversation.RecordType,
                GetMessageMapper(conversation),
                arg as string);

            _ = Task.Run(() => AddMessageToPatientRecordAsync(request));
        }

        private IEnumerable<IMessageVieModelToSourceMapper> GetMessageMapper(IInTrayConversationViewModel conversation)
        {
            // The Select is lazy: each message is mapped only when the request's consumer
            // enumerates this sequence.
            return conversation.Messages.Select(m => _sourceMapperFactory.Get(m));
        }

        /// <summary>
        /// Any exception from the orchestration is shown as a dialog on the dispatcher. The
        /// updating flag is always lowered there too, since this runs off the UI thread.
        /// </summary>
        private async Task AddMessageToPatientRecordAsync(PatientRecordMessageUpdateRequest request)
        {
            try
            {
                await OrchestrateAddToPatientRecordAsync(request);
            }
            catch (Exception ex)
            {
                _dispatchProvider.TryInvoke(() => ShowBuddyErrorMessage(ex));
            }
            finally
            {
                _dispatchProvider.TryInvoke(() => IsUpdatingConversation = false);
            }
        }

        /// <summary>
        /// Always reports the unknown error code, whatever the exception was, with the exception
        /// message as the body.
        /// </summary>
        private void ShowBuddyErrorMessage(Exception ex)
        {
            var messageTitle = "Send To Electronic Health Record";
            var header = "The message could not be added to the patient record.";
            var messageBody = ex.Message;
            var detail = string.Empty;
            var errorCode = (int)ErrorNumber.UnknownErrorCode;

            MessageDisplayUtility.ShowMessage(messageTitle, header, messageBody, detail, errorCode.ToString(), _eventAggregator);
        }

        private async Task OrchestrateAddToPatientRecordAsync(PatientRecordMessageUpdateRequest request)
        {
            try
            {
                // The orchestrator reports progress through the callback, which is shown in the
                // pop-up text on the dispatcher.
                var message = await _orchestrator.OrchestrateAddToPatientRecordAsync(request, updateMessage =>
                {
                    _dispatchProvider.TryInvoke(() => PopUpText = $"Update message '{updateMessage}'.");
                });

                _dispatchProvider.TryInvoke(() =>
                {
                    // The conversation is looked up again by id instead of reusing the selection,
                    // since the list may have changed while the request ran; if it is gone,
                    // nothing is refreshed.
                    var conversation = Conversations.FirstOrDefault(c => string.Equals(c.ConversationId, request.ConversationId));

                    conversation?.RefreshMessageStatus(message);
                });
            }
            catch (UpdateMessageStatusFailedException)
            {
                _logger.LogError($"Failed to update message status of conversation {request.ConversationId}.");
                // The matching conversation's message status is reset, then the exception is
                // rethrown so AddMessageToPatientRecordAsync shows the error dialog.
                _dispatchProvider.TryInvoke(() => Conversations.FirstOrDefault(c => string.Equals(c.ConversationId, request.ConversationId))?.ResetMessageStatus());
                throw;
            }
            finally
            {
                _dispatchProvider.TryInvoke(() => PopUpText = null);
            }
        }

        /// <summary>
        /// Captures the selection, asks the orchestrator to change the status, then updates the
        /// local status and lets ApplyStatusFilter drop the conversation if it no longer fits the
        /// list. Failures are logged and shown, not rethrown.
        /// </summary>
        private async Task UpdateConversationStatusAsync(ConversationStatus status)
        {
            if (SelectedConversation == null)
            {
                return;
            }

            IsUpdatingConversation = true;
            IInTrayConversationViewModel selectedConversation = null;

            try
            {
                selectedConversation = SelectedConversation;
                await _orchestrator.UpdateConversationStatusAsync(SelectedConversation.ConversationId, status);
                selectedConversation.Status = status;
                ApplyStatusFilter(selectedConversation);
                selectedConversation = null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to update status of conversation.");
                ShowError((int)ErrorNumber.UpdateConversationStatusFailed, ex);
            }
            finally
            {
                IsUpdatingConversation = false;
            }
        }

        /// <summary>
        /// The list is cleared only after the fetch succeeds, so a failed refresh keeps the
        /// existing conversations on screen and only shows the error.
        /// </summary>
        private async Task RefreshConversationListAsync()
        {
            IsUpdatingConversation = true;

            try
            {
                var response = await GetConversationsAsync(_messageFilter);

                Conversations.Clear();

                PopulateConversationList(response);
                UpdateAreNewConversationsAvailable();
            }
            catch (Exception ex)
            {
                ShowError((int)ErrorNumber.RefreshConversationsFailed, ex);
            }
            finally
            {
                IsUpdatingConversation = false;
            }
        }

        /// <summary>
        /// Shows the dialog on the dispatcher; a null exception gives an empty message body, and
        /// the header comes from the error number.
        /// </summary>
        private void ShowError(int errorNo, Exception ex)
        {
            _dispatchProvider.TryInvoke(() =>
            {
                var messageTitle = "In Tray";
                var buddyErrorMessage = new BuddyErrorMessage(errorNo);

                var header = buddyErrorMessage.MessageHeader;
                var messageBody = ex?.Message ?? string.Empty;
                var detail = string.Empty;
                var errorCode = errorNo;

                MessageDisplayUtility.ShowMessage(messageTitle, header, messageBody, detail, errorCode.ToString(), _eventAggregator);
            });
        }

        /// <summary>
        /// A null response adds nothing. Otherwise each returned conversation is wrapped by the
        /// factory and appended, so callers decide whether to clear the list first.
        /// </summary>
        private void PopulateConversationList(IGetConversationsResponse response)
        {
            _dispatchProvider.TryInvoke(() =>
            {
                if (response == null)
                {
                    return;
                }

                foreach (var conversation in response.Conversations)
                {
                    var cvm = _conversationViewModelFactory.Get(conversation);
                    Conversations.Add(cvm);
                }
            });
        }
        /// <summary>
        /// The date filter queries all conversations and the patient filter queries the current
        /// patient's conversations; both apply the current status filter and page operation. Any
        /// other filter throws NotSupportedException, which the callers report as a refresh
        /// failure.
        /// </summary>
        private async Task<IGetConversationsResponse> GetConversationsAsync(ConversationFilter filter, PageOperation pageOperation = PageOperation.None)
        {
            switch (filter)
            {
                case ConversationFilter.Date:
                    var result1 = await _orchestrator.GetConversationsAsync(ConversationStatusFilter, pageOperation);
                    return result1;
                case ConversationFilter.Patient:
                    var result2 = await _orchestrator.GetPatientConversationsAsync(ConversationStatusFilter, pageOperation);
                    return result2;
                default:
                    throw new NotSupportedException($"Conversation filter {filter} not supported.");
            }
        }

        /// <summary>
        /// Uses PageOperation.Add and does not clear the list, so the next page is appended to the
        /// conversations already shown.
        /// </summary>
        private async Task GetMoreConversationsAsync()
        {
            IsUpdatingConversation = true;

            try
            {
                var response = await GetConversationsAsync(MessageFilter, PageOperation.Add);
                PopulateConversationList(response);
            }
            catch (Exception ex)
            {
                ShowError((int)ErrorNumber.RefreshConversationsFailed, ex);
            }
            finally
            {
                IsUpdatingConversation = false;
            }
        }

        private void OnClinicalSystemRunningStateChanged(ClinicalSystemRunningStateChangedEvent actionInfo)
        {
            _dispatchProvider.TryInvoke(SetViewState);
        }

        /// <summary>
        /// Only the patient filter depends on the current patient, so other filters ignore this
        /// event.
        /// </summary>
        private void OnCurrentPatientChanged(CurrentPatientChangedEvent eventInfo)
        {
            if (MessageFilter == ConversationFilter.Patient)
            {
                _ = RefreshConversationListAsync();
            }
        }

        private void OnMessageFilingStatusChanged(MessageFilingStatusChangedEvent e)
        {
            // The nullable result is null when nothing is selected, so the != true test below
            // covers both "no selection" and "no matching message".
            var hasMessagedFiled = SelectedConversation?.Messages.Any(m => string.Equals(m.ConversationId, e.ConversationMessage.ConversationId));

            if (hasMessagedFiled != true)
            {
                return;
            }

            SelectedConversation.RefreshMessageStatus(e.ConversationMessage);
        }

        /// <summary>
        /// Removes the patient and running-state subscriptions and detaches the observer handler
        /// that InitializeAsync attached.
        /// </summary>
        public void CleanUp()
        {
            _eventAggregator.Unsubscribe<CurrentPatientChangedEvent>(this);
            _eventAggregator.Unsubscribe<ClinicalSystemRunningStateChangedEvent>(this);

            if (_inTrayObserver != null)
            {
                _inTrayObserver.MyLastOpenConversationChanged -= InTrayObserver_MyLastOpenConversationChanged;
            }
        }

        /// <summary>
        /// Images open in the viewer dialog; any other file type is downloaded through the
        /// orchestrator.
        /// </summary>
        public async Task OpenAttachmentAsync(GetMessageAttachmentRequest request)
        {
            if (IsImage(request))
            {
                ShowAttachedImage(request);
                return;
            }

            await DownloadAttachmentAsync(request);
        }

        public async Task DownloadAttachmentAsync(GetMessageAttachmentRequest request)
        {
            IsUpdatingConversation = true;

            try
            {
                await _orchestrator.DownloadAttachmentAsync(request);
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
            finally
            {
                // The flag is lowered through the dispatcher because the awaited download may
                // resume on another thread.
                _dispatchProvider.TryInvoke(() => IsUpdatingConversation = false);
            }
        }

        private void InTrayObserver_MyLastOpenConversationChanged(object sender, EventArgs e)
        {
            _dispatchProvider.TryInvoke(UpdateAreNewConversationsAvailable);
        }

        private bool CanExecuteGetMoreConversationsCommand(object arg)
        {
            return true;
        }

        private void ExecuteGetMoreConversationsCommand(object obj)
        {
            _ = GetMoreConversationsAsync();
        }

        /// <summary>
        /// Example: if the observer's last open conversation id is "c7", the filter is Current and
        /// no loaded conversation has id "c7", the banner flag is true; if "c7" is loaded, or the
        /// filter is Closed, it is false.
        /// </summary>
        private void UpdateAreNewConversationsAvailable()
        {
            AreNewConversationsAvailable = _inTrayObserver.MyLastOpenConversation != null
                && ConversationStatusFilter == ConversationStatusFilter.CurrentConversations
                && !Conversations.Any(c => string.Equals(c.ConversationId, _inTrayObserver.MyLastOpenConversation));
        }

        /// <summary>
        /// Uses the attachment-download error number for both the header lookup and the displayed
        /// code.
        /// </summary>
        private void ShowDownloadError(Exception ex)
        {
            var buddyErrorMessage = new BuddyErrorMessage((int)ErrorNumber.GetConversationAttachmentFailed);
            var messageTitle = "Download Attachment";
            var header = buddyErrorMessage.MessageHeader;
            var messageBody = ex?.Message ?? string.Empty;
            var detail = string.Empty;
            var errorCode = (int)buddyErrorMessage.ErrorNumber;

            MessageDisplayUtility.ShowMessage(messageTitle, header, messageBody, detail, errorCode.ToString(), _eventAggregator);
        }

        private bool IsImage(GetMessageAttachmentRequest request)
        {
            // The match is case-sensitive: "scan.png" counts as an image, but "scan.PNG" does not
            // and is downloaded.
            return SupportedImageExtensions.Any(extn => request.FileName.EndsWith(string.Concat(".", extn)));
        }

        private void ShowAttachedImage(GetMessageAttachmentRequest request)
        {
            try
            {
                var imageViewer = _imageViewerFactory.Get(request);
                // ShowDialog is modal and does not return until the viewer closes; errors creating
                // or showing it go to OnError.
                imageViewer.ShowDialog();
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// A conversation stays in the list under AllConversations, when it is New under the
        /// current filter, or when it is Deleted under the closed filter; otherwise it is removed.
        /// Example: closing under the current filter sets Deleted, so it is removed.
        /// </summary>
        private void ApplyStatusFilter(IInTrayConversationViewModel conversation)
        {
            if (_conversationStatusFilter == ConversationStatusFilter.AllConversations
                || conversation.Status == ConversationStatus.New && _conversationStatusFilter == ConversationStatusFilter.CurrentConversations
                || (conversation.Status == ConversationStatus.Deleted && _conversationStatusFilter == ConversationStatusFilter.ClosedConversations))
            {
                return;
            }

            // The selection is cleared before removal so the setter unmarks it and detaches the
            // PropertyChanged handler while it is still in the list.
            if (SelectedConversation == conversation)
            {
                SelectedConversation = null;
            }

            _ = Conversations.Remove(conversation);
        }
    }
}
