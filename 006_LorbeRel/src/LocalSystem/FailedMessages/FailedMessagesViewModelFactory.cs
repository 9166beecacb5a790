using System;
using TordeNia.DataAccess.InTray.FailedMessages;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.DataAccess.InTray.FailedMessages;
using TordeNia.Widget.TargetSystems;
using TordeNia.Widget.ViewModels.InTray;
using Unity;

namespace TordeNia.Widget.InTray.FailedMessages
{
    public class FailedMessagesViewModelFactory 
        : IConversationViewModelFactory<FailedMessageViewModel, IConversationSummary, FailedMessageStatusFilter>
    {
        private readonly IBuddyState _buddyState;
        private readonly Func<FailedMessageViewModel> _defaultViewModelConstructor;
        private readonly Func<FailedMessageViewModel> _systmOneViewModelConstructor;

        public FailedMessagesViewModelFactory(
            IBuddyState buddyState,
            Func<FailedMessageViewModel> defaultViewModelConstructor,
            [Dependency("SystmOne")] Func<FailedMessageViewModel> systmOneViewModelConstructor)
        {
            _buddyState = buddyState;
            _defaultViewModelConstructor = defaultViewModelConstructor;
            _systmOneViewModelConstructor = systmOneViewModelConstructor;
        }

        public FailedMessageViewModel Get(IConversationSummary conversation, FailedMessageStatusFilter statusFilter)
        {
            Func<FailedMessageViewModel> viewModelConstructor = _buddyState.ClinicalSystemType switch
            {
                ClinicalRecordsSystemType.SystmOne => _systmOneViewModelConstructor, _ => _defaultViewModelConstructor
            };

            FailedMessage conv = conversation as FailedMessage;

            FailedMessageViewModel viewModel = viewModelConstructor();

            viewModel.ConversationId = conv.ConversationId;
            viewModel.MessageId = conv.MessageId;
            viewModel.RecordedDateTime = conv.RecordedDateTime;
            viewModel.Source = conv.Source;
            viewModel.ResendAttempts = conv.ResendAttempts;
            viewModel.ReceivedDateTime = conv.ReceivedDateTime;
            viewModel.HasAttachments = conv.HasAttachments;
            viewModel.Attachments = conv.Attachments;
            viewModel.StatusFilter = statusFilter;

            return viewModel;
        }
    }
}
