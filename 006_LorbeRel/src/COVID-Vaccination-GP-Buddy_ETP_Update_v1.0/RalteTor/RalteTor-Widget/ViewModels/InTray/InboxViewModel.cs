/*
 * Turns inbox commands and server responses into changes to the inbox list. Paging and filter
 * commands hand off to async loaders or flip the filter-window flag. RenderConversations adds one
 * view model per conversation, choosing the factory by concrete type and the current tab. The
 * static predicates match items by id for lookups.
 */
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.InTray.FailedMessages;
using TordeNia.DataAccess.InTray.Triage;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.Widget.ClinicalSystems.Events;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.InTray;
using TordeNia.Widget.MessageDialogs;
using System;

namespace TordeNia.Widget.ViewModels.InTray
{
	public partial class InboxViewModel : ViewModelBase, IInboxViewModel
	{
		/// <summary>
		/// Async void lets a parameterless command start the page load, but callers get no task to
		/// await or observe.
		/// </summary>
		private async void NextPage()
		{
			await LoadNextPageAsync();
		}

		private async void PreviousPage()
		{
			await LoadPreviousPageAsync();
		}

		private async void ToggleFilterWindow()
		{
			IsFilterWindowOpen = !IsFilterWindowOpen;
		}

		private async void HideFilterWindow()
		{
			IsFilterWindowOpen = false;
		}

		private async void ApplyFilters()
		{
			await ApplyFiltersAsync();
		}

		private async void ClearFilters()
		{
			await ClearFiltersAsync(true);
		}

		private void ShowFetchMessagesError(int errorNo, Exception ex)
		{
			// The error number selects the stored user-facing text. A null exception becomes an
			// empty detail string.
			BuddyErrorMessage errorMessage = MyMessageBoxContentStore.GetMessage(errorNo);
			MyMessageBox.ShowBuddyError(
				"Unable to fetch messages",
				errorMessage.Message,
				ex?.Message ?? string.Empty,
				"InboxViewModel.FetchMessages",
				errorNo.ToString(),
				ClinicalSystemName);
		}

		private void RenderConversations(IGetConversationsResponse response)
		{
			// A null response or list adds nothing and leaves existing items as they are.
			if (response?.List == null)
			{
				return;
			}

			foreach (IConversationSummary conversation in response.List)
			{
				// This is an exact type comparison, so subclasses of TriageItem fall through to
				// the later branches.
				if (conversation.GetType() == typeof(TriageItem))
				{
					// A triage item arriving on a claimable or claimed tab switches the filter to
					// TriagedTodayTab. The switch persists for later items in this loop and beyond
					// it.
					if (ConversationStatusFilter == ConversationStatusFilter.ClaimableTab ||
						ConversationStatusFilter == ConversationStatusFilter.ClaimedTab)
					{
						ConversationStatusFilter = ConversationStatusFilter.TriagedTodayTab;
					}

					if (ConversationStatusFilter == ConversationStatusFilter.TriagedTodayTab)
					{
						InboxMessages.Add(_triageViewModelFactory.Create(conversation, TriageStatusFilter.TriagedToday));
					}
					else if (ConversationStatusFilter == ConversationStatusFilter.TriagedThisWeekTab)
					{
						InboxMessages.Add(_triageViewModelFactory.Create(conversation, TriageStatusFilter.TriagedThisWeek));
					}
				}
				else if (conversation.GetType() == typeof(FailedMessage))
				{
					// On any other tab, failed messages are dropped rather than shown.
					if (ConversationStatusFilter == ConversationStatusFilter.PendingRequests)
					{
						InboxMessages.Add(_failedMessageViewModelFactory.Create(conversation, FailedMessageStatusFilter.PendingWaitingToSend));
					}
					else if (ConversationStatusFilter == ConversationStatusFilter.FailedRequests)
					{
						InboxMessages.Add(_failedMessageViewModelFactory.Create(conversation, FailedMessageStatusFilter.Failed));
					}
				}
				else
				{
					InboxMessages.Add(_conversationViewModelFactory.Create(conversation, ConversationStatusFilter));
				}
			}
		}

		private static bool IsFiledMessage(IMessageViewModel m, MessageFilingStatusChangedEvent e)
		{
			return m.Id == e.Message.MessageId;
		}

		private static bool UserObjectMatchesSelectedUser(UserItem u, SerializableKeyValuePair<string, object> requestedUserOrTeam)
		{
			// The right value is converted to a string before comparing, so an int 42 matches
			// UserOrTeamId "42".
			return u.UserOrTeamId == Convert.ToString(requestedUserOrTeam.KeyValuePairRightValue);
		}

		private static bool IsRequestedTemplate(PqTemplate pqTemplate, int requestedTemplate)
		{
			return pqTemplate.Id == requestedTemplate;
		}
	}
}
