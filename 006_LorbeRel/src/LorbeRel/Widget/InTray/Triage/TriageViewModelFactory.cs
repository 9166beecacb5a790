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
            Func<TriageViewModel> constructor = _buddyState.ClinicalRecordsSystemType == ClinicalRecordsSystemType.TPP_SystmOne ? _systmOneViewModelConstructor : _defaultViewModelConstructor;
            TriageItem triageItem = conversation as TriageItem;
            var viewModel = constructor();

            viewModel.IsRequestEprScrStatus = triageItem.IsRequestEprScrStatus;
            viewModel.IsFyiScrStatus = triageItem.IsFyiScrStatus;
            viewModel.IsDoneInSystmOneStatus = triageItem.IsDoneInSystmOneStatus;
            viewModel.IsKioskVoicemailStatus = triageItem.IsKioskVoicemailStatus;
            viewModel.IsReadPatientContactMessage = triageItem.IsReadPatientContactMessage;
            viewModel.IsUrgent = triageItem.IsUrgent;
            viewModel.IsImmunisation = triageItem.IsImmunisation;

            return viewModel;
        }
    }
}
