/*
 * Builds one failed-message view model per conversation summary. The target system type in the
 * shared state picks which injected constructor delegate to call. The factory then copies the
 * conversation's fields onto the new instance and stamps it with the status filter it was
 * requested under. Both delegates come from Unity, one through a named registration, so each
 * target system can get its own view model type while callers use one interface.
 */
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

        /// <summary>
        /// The third delegate is resolved from the Unity registration named in the Dependency
        /// attribute, not the default one.
        /// </summary>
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
            // Only the one matched system type uses the named constructor; every other value falls
            // through the discard to the default.
            Func<FailedMessageViewModel> viewModelConstructor = _buddyState.TargetSystemType switch
            {
                ClinicalRecordsSystemType.SystmOne => _systmOneViewModelConstructor, _ => _defaultViewModelConstructor
            };

            // The summary is cast to the concrete FailedMessage so its failed-message fields can
            // be copied.
            FailedMessage conv = conversation as FailedMessage;

            // A fresh instance is created on each call, so every conversation gets its own view
            // model.
            FailedMessageViewModel viewModel = viewModelConstructor();

            viewModel.ConversationId = conv.ConversationId;
            viewModel.PatientId = conv.PatientId;
            // Recipient is mapped to the patient name and RecipientEndpoint to the phone number,
            // so the names on the two types differ.
            viewModel.PatientName = conv.Recipient;
            viewModel.RecipientPhoneNumber = conv.RecipientEndpoint;
            viewModel.Sender = conv.Sender;
            viewModel.Gateway = conv.Gateway;
            viewModel.SMSType = conv.SMSType;
            viewModel.MessageDateTime = conv.RecentMessageDateTime;
            viewModel.Description = conv.Body;
            viewModel.ReplyRequested = conv.ReplyRequested;
            viewModel.PQTemplateId = conv.PQTemplateId;
            viewModel.FailedMessageStatusFilter = statusFilter;

            return viewModel;
        }
    }
}
