using TordeNia.Widget.BuddyCommon;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Makes the confirmation shown before a message goes: none when nothing needs the sender's attention.
    /// </summary>
    public static class ProceedViewModelFactory
    {
        public static ProceedViewModel CreateWithSender(IBuddyState buddyState, ProcessMessageRequestInfo proceedInfo, ISettingsProvider settingsProvider)
        {
            var proceedViewModel = new ProceedViewModel(buddyState, proceedInfo, settingsProvider);
            return proceedViewModel.GetIsConfirmationRequired() ? proceedViewModel : null;
        }
    }
}
