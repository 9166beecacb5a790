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

namespace TordeNia.Widget.ViewModels.InTray
{
    public partial class InboxViewModel : ViewModelBase, IInboxViewModel, IViewModel, INotifyPropertyChanged, ICleanable
    {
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
            this.CurrentConversationPage = 1;
            this.IsFilterWindowOpen = false;

            this.SaveFilterPreferences();

            await this.LoadPage(this.CurrentConversationPage);
        }


        public async Task ClearFilters(bool refreshConversationList)
        {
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
            this.RaisePropertyChanged(nameof(HasActiveFilters));
            this.RaisePropertyChanged(nameof(FilterSummary));

            if (refreshConversationList)
            {
                this.ClearFilterPreferences();

                await this.LoadPage(this.CurrentConversationPage);
            }
        }


        public async Task LoadNextPage()
        {
            await this.LoadPage(this.CurrentConversationPage + 1);
        }

        public async Task LoadPreviousPage()
        {
            await this.LoadPage(this.CurrentConversationPage - 1);
        }
    }

}
