/*
 * Fetches inbox conversations through an orchestrator and drives paging and filtering for the
 * inbox view. The detail lookups log a GetConversationDetailException and then rethrow it, so
 * callers still see the failure. ApplyFilters and ClearFilters both reset to page one, then save
 * or clear stored filter preferences before reloading through LoadPage. Initialisation sets
 * default ordering and open-status filters, maps practice info into triage state, and loads open
 * conversations. It then refreshes the observer, subscribes to new replies, and builds a template
 * list headed by a placeholder entry.
 */
using TordeNia.ClinicalSystems;
using TordeNia.Common;
using TordeNia.Common.Models;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.InTray;
using TordeNia.Widget.MessageDialogs;
using TordeNia.Widget.Orchestrators;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using TordeNia.DataAccess.ConsultationOutcomes;
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.DataAccess.InTray.Triage;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.MessageBar;
using TordeNia.Widget.StagedLetter;
using TordeNia.Widget.StagedMessages;
using TordeNia.Widget.StagedTasks;
using TordeNia.Widget.ViewModels.BuddyCommon;
using TordeNia.Widget.ViewModels.FormsAndLetters;
using TordeNia.Widget.ViewModels.InTray.Attachments;
using TordeNia.Widget.DataAccess.InTray.Triage;

namespace TordeNia.Widget.ViewModels.InTray
{
    public partial class InboxViewModel : ViewModelBase, IInboxViewModel, IViewModel, INotifyPropertyChanged, ICleanable
    {
        /// <summary>
        /// Passes the filter and page number straight to the orchestrator and returns its response
        /// unchanged.
        /// </summary>
        public async Task<IGetConversationsResponse> GetConversations(ConversationFilter filter, int page)
        {
            IGetConversationsResponse conversationsResponse = await this._orchestrator.GetConversations(filter, page);

            List<IConversationSummary> conversations = conversationsResponse.Conversations;

            return conversationsResponse;
        }


        public async Task<IConversation> GetConversationDetail(string conversationId)
        {
            try
            {
                var conversation = await this._orchestrator.GetConversationDetail(conversationId);
                return conversation;
            }
            catch (GetConversationDetailException gcde)
            {
                // The logged event name joins the alias constant with the error type details, and
                // the message text carries the exception's HResult as a code.
                var message = new BuddyErrorMessage(gcde);
                HelpLogger.LogEvent(
                                Constants.tordeNiaAlias +
                                message.GetErrorTypeDetails(),
                                gcde.Message + "., Code: " + gcde.HResult,
                                this
                                );

                // A bare throw keeps the original stack trace, so the caller receives the same
                // exception after it has been logged.
                throw;
            }
        }

        public async Task<IConversation> GetOutgoingDetail(string outgoingId)
        {
            try
            {
                var conversation = await this._orchestrator.GetOutgoingDetail(outgoingId);
                return conversation;
            }
            catch (GetConversationDetailException gcde)
            {
                var message = new BuddyErrorMessage(gcde);
                HelpLogger.LogEvent(
                                Constants.tordeNiaAlias +
                                message.GetErrorTypeDetails(),
                                gcde.Message + "., Code: " + gcde.HResult,
                                this
                                );

                throw;
            }
        }


        public async Task ApplyFilters()
        {
            // Starting from page one means the new filter's results are shown from the beginning
            // rather than at the old page position.
            this.CurrentConversationPage = 1;
            this.IsFilterWindowOpen = false;

            // Preferences are saved before the reload, so they persist even if loading the page
            // fails.
            this.SaveFilterPreferences();

            await this.LoadPage(this.CurrentConversationPage);
        }


        public async Task ClearFilters(bool refreshConversationList)
        {
            // The backing fields are written directly and raise no notification themselves, which
            // is why PropertyChanged is raised by hand below.
            this._selectedItem = null;
            this._selectedItemText = null;

            this.SelectedFilingStatusIndex = 0;
            this.UnreadOnly = false;
            this.CurrentConversationPage = 1;
            this.IsFilterWindowOpen = false;
            this.AttachmentsOnly = false;
            this.SelectedTemplate = TemplateItem.Empty;

            this.RaisePropertyChanged(nameof(SelectedItem));
            this.RaisePropertyChanged(nameof(SelectedItemText));
            // HasActiveFilters and FilterSummary depend on the fields reset above, so they are
            // refreshed as well.
            this.RaisePropertyChanged(nameof(HasActiveFilters));
            this.RaisePropertyChanged(nameof(FilterSummary));

            // When this is false, only the in-memory filter state is reset, and both the stored
            // preferences and the displayed list are left as they are.
            if (refreshConversationList)
            {
                this.ClearFilterPreferences();

                await this.LoadPage(this.CurrentConversationPage);
            }
        }


        public async Task LoadNextPage()
        {
            // The next page number comes from CurrentConversationPage, so from page 3 this
            // requests page 4; no upper bound is checked here.
            await this.LoadPage(this.CurrentConversationPage + 1);
        }

        public async Task LoadPreviousPage()
        {
            // From page 1 this passes 0, because no lower bound is checked here.
            await this.LoadPage(this.CurrentConversationPage - 1);
        }

        /// <summary>
        /// Fetches detail for display; any detail failure propagates to the caller unchanged.
        /// </summary>
        private async Task<IConversation> GetConversationDetailForView(string conversationId)
        {
            try
            {
                var detail = await _orchestrator.GetConversationDetail(conversationId);
                return detail;
            }
            catch (GetConversationDetailException e)
            {
                var error = new BuddyErrorMessage("Error...", "Error Code 117539: View Conversation", e.AdditionalInfo, "InboxViewModel sendMessage", e.StatusCode, _buddyState);
                throw;
            }
        }

        private async Task InitialiseConversationsAndMessageListener()
        {
            _messageFilter = ConversationFilter.LatestFirst;
            _conversationStatusFilter = ConversationStatusFilter.Open;
            var info = _connectRepository.GetPracticeInfo(_buddyState.UserSession);
            // Triage state is only set when practice info is returned, so a null result leaves any
            // earlier triage state in place.
            if (info != null)
            {
                StateForTriage model = MapConnectGetPracticeResponseToStateForTriage(info);
                SetStateForTriage(model);
            }
            
            await GetOpenConversations();
            // The handler for new replies is attached only after the initial load and observer
            // refresh have completed.
            await _inboxObserver.RefreshAsync(true);

            _inboxObserver.NewMyReply += InTrayObserver_NewMyReply;

            _userAndTeamsResponse = await _referenceDataService.GetUsersAndTeamsAsync();

            var templates = await _templateRepository.GetPqTemplatesAsync(true);

            // A new collection replaces any earlier one, so repeating initialisation does not add
            // duplicate templates.
            ListTemplateCategory = new ObservableCollection<PqTemplate>();
            var templatesByCategory = ListTemplateCategory;

            // The placeholder with Id -1 sits at index 0 ahead of the real templates, which follow
            // sorted by Caption.
            var placeholder = new PqTemplate();
            placeholder.Id = -1;
            placeholder.Caption = "Select Template";
            templatesByCategory.Add(placeholder);

            var sortedTemplatesByCategory = templates.OrderBy(s => s.Caption).ToList();
            sortedTemplatesByCategory.ForEach(s => templatesByCategory.Add(s));

            CallFilteredConversations($"InitialiseConversationsAndMessageListener");
        }

        private async Task RefreshConversationStatus()
        {
            // Reloads CurrentPage, which is a separate property from the CurrentConversationPage
            // used by the paging methods above.
            await LoadConversationsPage(CurrentPage);
        }

        private async Task FilterConversations()
        {
            await LoadConversationsPage(1);
            // The filter panel is hidden only after page 1 has finished loading.
            IsFilterVisible = false;
        }
    }

}
