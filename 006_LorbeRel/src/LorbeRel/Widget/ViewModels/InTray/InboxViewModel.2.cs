using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TordeNia.DataAccess.ConsultationOutcomes;
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.DataAccess.InTray.Triage;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.MessageBar;
using TordeNia.Widget.MessageDialogs;
using TordeNia.Widget.StagedLetter;
using TordeNia.Widget.StagedMessages;
using TordeNia.Widget.StagedTasks;
using TordeNia.Widget.ViewModels.BuddyCommon;
using TordeNia.Widget.ViewModels.FormsAndLetters;
using TordeNia.Widget.ViewModels.InTray.Attachments;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.DataAccess.InTray.Triage;

namespace TordeNia.Widget.ViewModels.InTray
{
    public partial class InboxViewModel : ViewModelBase, IInboxViewModel, ICleanable
    {
        private async Task<IConversation> GetConversationDetail(string conversationId)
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
            if (info != null)
            {
                StateForTriage model = MapConnectGetPracticeResponseToStateForTriage(info);
                SetStateForTriage(model);
            }
            
            await GetOpenConversations();
            await _inboxObserver.RefreshAsync(true);

            _inboxObserver.NewMyReply += InTrayObserver_NewMyReply;

            _userAndTeamsResponse = await _referenceDataService.GetUsersAndTeamsAsync();

            var templates = await _templateRepository.GetPqTemplatesAsync(true);

            ListTemplateCategory = new ObservableCollection<PqTemplate>();
            var templatesByCategory = ListTemplateCategory;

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
            await LoadConversationsPage(CurrentPage);
        }

        private async Task FilterConversations()
        {
            await LoadConversationsPage(1);
            IsFilterVisible = false;
        }
    }
}
