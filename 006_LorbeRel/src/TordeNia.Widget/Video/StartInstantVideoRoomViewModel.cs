/*
 * Creates an instant video session through the repository, joins the call with the practitioner
 * URL, and keeps the session data. The copy-link command later reads that data to put the guest
 * URL on the clipboard. Copying also shows a tooltip, and the timer calls Stop after _waitTime to
 * hide it again. StartInstantRoomAsync has to succeed before any copy, because the command reads
 * the stored session data.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using TordeNia.DataAccess.Video;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess.Video;

namespace TordeNia.Widget.Video
{
    public class StartInstantVideoRoomViewModel : ViewModelBase, IStartInstantVideoRoomViewModel
    {
        private bool _isCopyLinkTooltipVisible;
        /// <summary>
        /// How long the copy-link tooltip stays visible after each copy.
        /// </summary>
        private TimeSpan _waitTime = TimeSpan.FromSeconds(30);
        private readonly IVideoCallProvider _videoCallProvider;
        private readonly IVideoRepository _videoRepository;
        private readonly ITimer _timer;
        /// <summary>
        /// Null until CreateInstantVideoSessionAsync returns, and it is then kept for
        /// ExecuteCopyLink.
        /// </summary>
        private CreateInstantVideoSessionReponse _videoSessionData;


        public StartInstantVideoRoomViewModel(
            IVideoCallProvider videoCallProvider,
            IVideoRepository videoRepository,
            ITimer timer)
        {
            _videoCallProvider = videoCallProvider;
            _videoRepository = videoRepository;
            _timer = timer;

            this.CopyLinkCommand = new RelayCommand(this.ExecuteCopyLink);
        }

        public bool IsCopyLinkTooltipVisible
        {
            get { return _isCopyLinkTooltipVisible; }
            private set
            {
                this.SetProperty(ref _isCopyLinkTooltipVisible, value);
            }
        }

        public ICommand CopyLinkCommand { get; private set; }

        public async Task StartInstantRoomAsync()
        {
            try
            {
                // The session data is stored before joining, so if JoinVideoCall fails the data is
                // kept but the error is still wrapped below.
                _videoSessionData = await _videoRepository.CreateInstantVideoSessionAsync();
                _videoCallProvider.JoinVideoCall(_videoSessionData.PractitionerUrl);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with a user-facing message, and the original exception
                // is kept as the inner exception.
                throw new Exception("Instant Room Failure. Please send an invite instead.", ex);
            }
        }

        /// <summary>
        /// Command for user to copy video url to clipboard
        /// </summary>
        public void ExecuteCopyLink(object obj)
        {
            this.IsCopyLinkTooltipVisible = true;

            // The timer is set up again with Stop as the callback on every copy, and it is stopped
            // before starting so an earlier countdown does not carry over.
            _timer.Set(Stop, _waitTime, TimeSpan.Zero);
            _timer.Stop();
            _timer.Start();

            // The guest URL goes to the clipboard, while the practitioner URL is the one used to
            // join.
            Clipboard.SetText(_videoSessionData.GuestUrl);
        }

        /// <summary>
        /// Timer callback that hides the tooltip and stops the timer itself.
        /// </summary>
        private void Stop()
        {
            this.IsCopyLinkTooltipVisible = false;

            _timer.Stop();
        }
    }
}
