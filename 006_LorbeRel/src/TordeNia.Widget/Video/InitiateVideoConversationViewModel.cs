/*
 * Controls which screen the video conversation window shows by swapping ContentViewModel between
 * three child view models. The select-invite screen comes first, and its StartInstantRoom and
 * CreateVideoConsultation events move the window to the instant room or the send-invite screen.
 * Prepopulate takes the same path as CreateVideoConsultation and also fills in the message text.
 * The send-invite view model is given the owning window, and it sets the window title through
 * WindowTitleChanged.
 */
using System;
using System.Threading.Tasks;
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.Video
{
    using TordeNia.Utility.Extensions;

    internal class InitiateVideoConversationViewModel : ViewModelBase, IInitiateVideoConversationViewModel
    {
        private IViewModel _contentViewModel;

        private readonly ISelectInviteViewModel _selectInviteViewModel;
        private readonly ISendInviteViewModel _sendInviteViewModel;
        private readonly IStartInstantVideoRoomViewModel _startInstantVideoRoomViewModel;

        public InitiateVideoConversationViewModel(
            Func<ISelectInviteViewModel> selectInviteViewModelFactory,
            Func<ISendInviteViewModel> sendInviteFactory,
            IStartInstantVideoRoomViewModel startInstantVideoRoomViewModel)
        {
            // Each factory is called once here, so this instance owns its own select and send view
            // models; the instant room view model is used as passed in.
            _selectInviteViewModel = selectInviteViewModelFactory();
            _sendInviteViewModel = sendInviteFactory();
            _startInstantVideoRoomViewModel = startInstantVideoRoomViewModel;

            // The window opens on the selection screen until one of its events switches the
            // content.
            this.ContentViewModel = _selectInviteViewModel;

            _selectInviteViewModel.StartInstantRoom += this.SelectInviteViewModel_StartInstantRoom;
            _selectInviteViewModel.CreateVideoConsultation += this.SelectInviteViewModel_CreateVideoConsultation;
            _sendInviteViewModel.WindowTitleChanged += this.SendInviteViewModel_WindowTitleChanged;
        }

        public bool IsDisabled => false;

        public IViewModel ContentViewModel
        {
            get { return _contentViewModel; }
            private set { this.SetProperty(ref _contentViewModel, value); }
        }

        private async void SelectInviteViewModel_CreateVideoConsultation(object sender, EventArgs e)
        {
            await _sendInviteViewModel.InitializeAsync();

            // The title is cleared before the send screen appears, so it stays blank until that
            // view model raises WindowTitleChanged.
            this.OwningWindow.Title = "";
            this.ContentViewModel = _sendInviteViewModel;
            _sendInviteViewModel.SetWindow(this.OwningWindow);
        }

        /// <summary>
        /// Does the same initialise, switch and SetWindow sequence as the create-consultation
        /// handler, then puts messageText, passed through DefaultTo with an empty string, into the
        /// message input; the other arguments are not read here.
        /// </summary>
        public async Task Prepopulate(string patientId, string messageText, string originalMessageId, string originalMessageDate)
        {
            await _sendInviteViewModel.InitializeAsync();

            this.OwningWindow.Title = "";
            this.ContentViewModel = _sendInviteViewModel;
            _sendInviteViewModel.SetWindow(this.OwningWindow);

            var updatedMessageText = messageText.DefaultTo(string.Empty);
            _sendInviteViewModel.MessageInputViewModel.MessageText = updatedMessageText;
        }

        private async void SelectInviteViewModel_StartInstantRoom(object sender, EventArgs e)
        {
            // If StartInstantRoomAsync throws, the next line is not reached and the selection
            // screen stays in place.
            await _startInstantVideoRoomViewModel.StartInstantRoomAsync();
            this.ContentViewModel = _startInstantVideoRoomViewModel;
        }

        private void SendInviteViewModel_WindowTitleChanged(object sender, EventArgs e)
        {
            // Assumes the event comes from a SendInviteViewModel; any other sender makes the cast
            // null.
            this.OwningWindow.Title = (sender as SendInviteViewModel).WindowTitle;
        }

        /// <summary>
        /// Only the send-invite view model is disposed; CleanUp just calls this method.
        /// </summary>
        public void Dispose()
        {
            _sendInviteViewModel.Dispose();
        }

        public void CleanUp()
        {
            this.Dispose();
        }
    }
}
