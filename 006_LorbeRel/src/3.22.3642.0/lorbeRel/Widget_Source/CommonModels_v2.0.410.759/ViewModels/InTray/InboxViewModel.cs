/*
 * Loads one page of conversations into the inbox and changes which conversation is selected, first
 * filling a newly chosen item with detail fetched according to its concrete type. Both methods set
 * IsLoading while they work and reset it in a finally block. LoadConversations fetches before
 * clearing the selection and list, then recomputes paging and signals the refreshed handler.
 * AddConversationAsync finishes any detail fetch before it swaps the IsSelected flags and raises
 * notifications.
 */
namespace TordeNia.Widget.ViewModels.InTray
{
    using Common.ViewModels;
    using Helpers;
    using TordeNia.ClinicalSystems.Common.Models;
    using TordeNia.Widget.BuddyCommon;
    using TordeNia.Widget.Common.BusinessLogic;
    using TordeNia.Widget.Common.Data;
    using TordeNia.Widget.Common.Helpers;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;

    /// <summary>
    /// Manages the list of conversations for a single user
    /// </summary>
    public partial class InboxViewModel : ViewModelBase, IInboxViewModel
    {
        public async Task LoadConversations(int page)
        {
            try
            {
                this.ClearApplicationError();
                this.IsLoading = true;
                this.IsAllInboxConversationsLoaded = false;

                IGetConversationsResponse snaphot = await this.GetConversations(this.Identity, page);

                // These steps run only after the fetch succeeds, so a failed download leaves the
                // previous list and selection on screen.
                this.SelectedConversation = null;
                this.Conversations.Clear();
                this.LoadConversationSnapshot(snaphot);
                // The page count is WorkflowCount, raised to 1 when it is zero, and the requested
                // page is capped at that count. For example, page 5 with WorkflowCount 3 gives
                // UpdatePaging(3, 3).
                this.UpdatePaging(Math.Min(page, snaphot.WorkflowCount == 0 ? 1 : snaphot.WorkflowCount), snaphot.WorkflowCount == 0 ? 1 : snaphot.WorkflowCount);

                this.IsAllInboxConversationsLoaded = false;
            }
            catch (Exception ex)
            {
                this.ShowApplicationError("Failed to download list of conversations", ex);
            }
            finally
            {
                this.IsLoading = false;
                // Because this sits in finally, listeners are notified after both success and
                // failure.
                this.refreshedHandler?.Invoke(this, EventArgs.Empty);
            }
        }

        public async Task AddConversationAsync(IConversationViewModel newConversation)
        {
            // Choosing the same instance again, including null when nothing is selected, returns
            // before IsLoading is touched.
            if (this._selectedConversation == newConversation)
            {
                return;
            }

            // There is no catch, so a failed detail fetch reaches the caller, and the selection
            // stays unchanged because the swap comes later.
            try
            {
                this.IsLoading = true;

                // Detail is fetched only for items flagged IsNew. Null items and items already
                // loaded go straight to the selection swap.
                if (newConversation != null && newConversation.IsNew)
                {
                    newConversation.LogInName = this.LogInName;

                    if (newConversation is ConversationViewModel)
                    {
                        Common.Data.IConversation conversation = await this.GetConversationDetail(newConversation.ConversationId);

                        newConversation.UpdateWith(conversation);
                        newConversation.SetPropertyInterestedParty(this.Identity);

                        if (!newConversation.IsTask)
                        {
                            // The attributes are loaded and awaited before the observer's
                            // SetAttributes and the send-enabled notification run. Tasks take the
                            // reply-state path instead.
                            await this._orchestrator.LoadConversationAttributes(newConversation.ConversationId);

                            await this._inboxObserver.SetAttributes();

                            newConversation.RaiseIsSendEnabledChanged();
                        }
                        else
                        {
                            newConversation.OnCanReplyChanged();
                        }
                    }
                    else if (newConversation is TriageViewModel)
                    {
                        // Triage items skip the interested-party step and the orchestrator
                        // attribute load.
                        Common.Data.IConversation conversation = await this.GetTriageDetail(newConversation.ConversationId);

                        newConversation.UpdateWith(conversation);

                        if (!newConversation.IsTask)
                        {
                            await this._inboxObserver.SetAttributes();

                            newConversation.RaiseIsSendEnabledChanged();
                        }
                        else
                        {
                            newConversation.OnCanReplyChanged();
                        }
                    }
                    else if (newConversation is FailedMessageViewModel)
                    {
                        // For failed messages, ConversationId is passed as an outgoing identifier.
                        Common.Data.IConversation conversation = await this.GetConversationDetailByOutgoingId(newConversation.ConversationId);

                        newConversation.UpdateWith(conversation);
                    }
                }

                // The old item's flag is cleared before the field moves, so the previous and new
                // items never both show as selected.
                if (this._selectedConversation != null)
                {
                    this._selectedConversation.IsSelected = false;
                }

                this._selectedConversation = newConversation;

                if (this._selectedConversation != null)
                {
                    this._selectedConversation.IsSelected = true;
                }

                // The backing field was set directly, so the change notification is raised by
                // hand, and WPF is asked to re-evaluate command availability.
                this.NotifyPropertyChanged(nameof(this.SelectedConversation));
                CommandManager.InvalidateRequerySuggested();
            }
            finally
            {
                this.IsLoading = false;
            }
        }
    }
}
