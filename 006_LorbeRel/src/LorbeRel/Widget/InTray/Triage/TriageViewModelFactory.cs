/*
 * Builds a TriageViewModel from a conversation summary. The buddy state's target system picks
 * which injected constructor delegate to call. Unity resolves the SystmOne variant under the
 * "SystmOne" dependency name and the default variant unnamed. After the chosen delegate produces
 * the view model, the summary's triage fields and the caller's status filter are copied onto it.
 */
namespace TordeNia.Widget.InTray.Triage
{
    using System;
    using DataAccess.InTray.Triage;
    using TordeNia.DataAccess.InTray.Triage;
    using TordeNia.Widget.BuddyCommon;
    using TordeNia.Widget.Common.Data;
    using TordeNia.Widget.TargetSystems;
    using Unity;
    using ViewModels.InTray;

    public class TriageViewModelFactory : IConversationViewModelFactory<TriageViewModel, IConversationSummary, TriageStatusFilter>
    {
        private readonly IBuddyState _buddyState;
        private readonly Func<TriageViewModel> _defaultViewModelConstructor;
        private readonly Func<TriageViewModel> _systmOneViewModelConstructor;

        public TriageViewModelFactory(IBuddyState buddyState, Func<TriageViewModel> defaultViewModelConstructor, [Dependency("SystmOne")] Func<TriageViewModel> systmOneViewModelConstructor)
        {
            _buddyState = buddyState;
            _defaultViewModelConstructor = defaultViewModelConstructor;
            _systmOneViewModelConstructor = systmOneViewModelConstructor;
        }

        public TriageViewModel Get(IConversationSummary conversation, TriageStatusFilter conversationStatusFilter)
        {
            // The target system is read on every call, so a later change to it affects the view
            // models built after it.
            Func<TriageViewModel> constructor = _buddyState.TargetSystemType == ClinicalRecordsSystemType.SystmOne ? _systmOneViewModelConstructor : _defaultViewModelConstructor;
            // The summary must be a TriageItem. For any other type, the as-cast gives null and the
            // first field read below throws.
            TriageItem triageItem = conversation as TriageItem;
            var viewModel = constructor();

            viewModel.ConversationId = triageItem.ConversationId;
            viewModel.PatientName = triageItem.PatientName;
            viewModel.RequestType = triageItem.RequestType;
            viewModel.Flagged = triageItem.Flagged;
            viewModel.HasAttachments = triageItem.HasAttachments;
            // The item's creation time becomes the message time shown in the view model.
            viewModel.MessageDateTime = triageItem.CreatedAt;
            viewModel.TriageStatusFilter = conversationStatusFilter;
            // The description goes through SetMessagePreview rather than a plain property, leaving
            // the view model to shape its preview text.
            viewModel.SetMessagePreview(triageItem.Description);

            return viewModel;
        }
    }
}
