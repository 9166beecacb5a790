/*
 * Part of an inbox view model that reloads its conversation list when clinical-system events
 * arrive or when paging and filter commands run. The commands and the status handler first await
 * CanConnectToClinicalIPM and only then call RefreshConversations, each passing its own boolean
 * flag. Loaded responses are built into a new list model on the dispatcher and swapped in whole.
 * CleanUp detaches the four event-aggregator subscriptions and the observer's reply handler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.BuddyCommon.Logging;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Config;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.ClinicalSystems.Events;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.InTray;

namespace TordeNia.Widget.ViewModels.InTray {
	public partial class InboxViewModel : ViewModelBase, IInboxViewModel {
		private void PopulateConversationList(IGetConversationsResponse response) {
			// The list is built, populated and given its initial selection before it is assigned,
			// so Conversations is only ever replaced by a complete list, and that replacement
			// happens on the dispatcher.
			_dispatchProvider.Post(() => {
				var conversations = new ExpandedConversationListViewModel();
				conversations.PopulateConversations(response);
				conversations.InitializeConversationsSelection();
				Conversations = conversations;

				NoResultsFromFilter = false;
			});
		}

		public bool NoResultsFromFilter { get; set; }
		public bool AreConversationsFiltered { get; set; }
		public int NumberOfFiltersApplied { get; set; }

		private async Task<IGetConversationsResponse> GetConversationsAsync(ConversationFilter filter, int page)
		{
			//Needed as otherwise an issue occurs when Clinical System Process is closing meaning Clinical System is closing results in an exception when accessing the Process.ExitCode
			await Task.Delay(ConfigurationManager.Settings.ReadStateRefreshDurationMilliseconds);

			var clinicalInTray = IoC.Get<IClinicalInTrayService>();

			return await clinicalInTray.GetInTrayAsync(filter, page);
		}

		private void OnClinicalSystemRunningStateChanged(ClinicalSystemRunningStateChangedEvent actionInfo) {
			// Any change in the running state closes the open conversation, whichever way the
			// state changed.
			_dispatchProvider.Post(CloseConversation);
		}

		private void OnCurrentPatientChanged(CurrentPatientChangedEvent eventInfo) {
			if (ClinicalSystemIsRunning) {
				// Patient changes are ignored unless the clinical system is running; otherwise the
				// global refresh command runs on a separate task rather than inside the event
				// handler.
				Task.Factory.StartNew(GlobalRefreshCommand.Execute);
			}
		}

		private void OnMessageFilingStatusChanged(MessageFilingStatusChangedEvent e) {
			// The result is a nullable bool that is null when no list is loaded, and the check
			// below treats null like false.
			var filedMessage = Conversations?.AllMessages.Any(m => m.MessageProxyId == e.Details.MessageProxyId);

			if (filedMessage != true) return;

			Conversations?.UpdateMessageFilingStatus(e.Details);
		}

		public void CleanUp() {
			_eventAggregator.Unsubscribe<CurrentPatientChangedEvent>(this);
			_eventAggregator.Unsubscribe<ClinicalSystemRunningStateChangedEvent>(this);
			_eventAggregator.Unsubscribe<MessageFilingStatusChangedEvent>(this);
			_eventAggregator.Unsubscribe<ConversationStatusChangedEvent>(this);

			// The observer may never have been set, so its handler is only removed when it exists.
			if (_inboxObserver != null)
				_inboxObserver.NewMyReply -= InTrayObserver_NewMyReply;
		}

		private void InTrayObserver_NewMyReply(object sender, EventArgs e)
		{
			// Passes true only while the first page is shown.
			_dispatchProvider.Post(() => RefreshConversations(CurrentPage == 1));
		}

		private void RefreshPageNavigation(int currentPage, int pageCount) {
			CurrentPage = currentPage;
			PageCount = pageCount;

			// These three properties are derived from CurrentPage and PageCount, so they are
			// announced only after both values are set.
			NotifyOfPropertyChange(nameof(PageCountDisplayText));
			NotifyOfPropertyChange(nameof(CanRunNextPage));
			NotifyOfPropertyChange(nameof(CanRunPreviousPage));
		}

		private async Task ExecuteNextPageCommandAsync() {
			// Because of ConfigureAwait(false), RefreshConversations may run off the calling
			// thread.
			if (await CanConnectToClinicalIPM().ConfigureAwait(false)) {
				RefreshConversations(false);
			}
		}

		private async Task ExecutePreviousPageCommandAsync() {
			if (await CanConnectToClinicalIPM().ConfigureAwait(false)) {
				RefreshConversations(true);
			}
		}

		private async Task OnConversationStatusChangedAsync()
		{
			if (await CanConnectToClinicalIPM().ConfigureAwait(false))
			{
				RefreshConversations(CurrentPage == 1);
			}
		}

		private async Task ExecuteApplyFilters()
		{
			if (await CanConnectToClinicalIPM().ConfigureAwait(false))
			{
				RefreshConversations(true);
			}
		}
	}
}
