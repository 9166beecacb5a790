/*
 * Builds the view model for one in-tray row from its summary. On each call it picks one of two
 * injected constructor delegates by the practice's target system; the SystmOne delegate is
 * resolved by Unity under the name "SystmOne". It then copies the summary's fields onto the new
 * view model, along with the status filter the row belongs to.
 */
using System;
using TordeNia.DataAccess.InTray;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.TargetSystems;
using Unity;

namespace TordeNia.Widget.ViewModels.InTray
{
    /// <summary>
    /// Creates the view model of a conversation of the in-tray list, the SystmOne one when the practice works in SystmOne.
    /// </summary>
    public class ConversationViewModelFactory : IConversationViewModelFactory<IConversationViewModel, IConversationSummary, ConversationStatusFilter>
    {
        private readonly IBuddyState _buddyState;
        private readonly Func<IConversationViewModel> _defaultViewModelConstructor;
        private readonly Func<IConversationViewModel> _systmOneViewModelConstructor;

        public ConversationViewModelFactory(IBuddyState buddyState, Func<IConversationViewModel> defaultViewModelConstructor, [Dependency("SystmOne")] Func<IConversationViewModel> systmOneViewModelConstructor)
        {
            _buddyState = buddyState;
            _defaultViewModelConstructor = defaultViewModelConstructor;
            _systmOneViewModelConstructor = systmOneViewModelConstructor;
        }

        public IConversationViewModel Get(IConversationSummary conversation, ConversationStatusFilter conversationStatusFilter)
        {
            // The choice is made on every call, so a change of target system applies to every row
            // created after that change.
            Func<IConversationViewModel> constructor = _buddyState.TargetSystemType == ClinicalRecordsSystemType.SystmOne ? _systmOneViewModelConstructor : _defaultViewModelConstructor;
            // Both casts throw InvalidCastException unless the summary is a ConversationSummary
            // and the constructor returns a ConversationViewModel.
            var summary = (ConversationSummary)conversation;
            var viewModel = (ConversationViewModel)constructor();

            viewModel.ConversationId = summary.ConversationId;
            viewModel.PatientId = summary.PatientConnectId;
            viewModel.Title = summary.Title;
            viewModel.FirstName = summary.FirstName;
            viewModel.LastName = summary.LastName;
            viewModel.MessageDateTime = summary.RecentMessageDateTime;
            // The preview is applied through a method rather than a property setter.
            viewModel.SetMessagePreview(summary.RecentMessagePreview);
            viewModel.DeliveryStatus = summary.DeliveryStatus;
            viewModel.DeliveryTime = summary.DeliveryTime;
            viewModel.Status = summary.Status;
            viewModel.IsVideoCall = summary.IsVideoCall;
            // IsPq is true whenever the summary carries any Pq object.
            viewModel.IsPq = summary.Pq != null;
            viewModel.IsRead = summary.IsRead;
            viewModel.ConversationStatusFilter = conversationStatusFilter;

            return viewModel;
        }
    }
}
