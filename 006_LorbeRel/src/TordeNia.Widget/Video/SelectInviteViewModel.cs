using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.ViewModels;

using System;
using System.Threading.Tasks;

namespace TordeNia.Widget.Video
{
    /// <summary>
    /// Only raises events; subscribers decide what creating a consultation or starting a room does.
    /// </summary>
    public class SelectInviteViewModel : ViewModelBase, ISelectInviteViewModel
    {
        #region Public properties

        public RelayCommand CreateVideoConsultationCommand { get; private set; }
        public RelayCommand StartInstantRoomCommand { get; private set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised with EventArgs.Empty; with no subscriber the matching command does nothing.
        /// </summary>
        public event EventHandler CreateVideoConsultation;
        public event EventHandler StartInstantRoom;

        #endregion

        #region Constructor

        public SelectInviteViewModel()
        {
            // Create commands
            CreateVideoConsultationCommand = new RelayCommand(async (_) => await ExecuteCreateVideoConsultation());
            // The command parameter is ignored; handlers run synchronously because the awaited
            // methods contain no await.
            StartInstantRoomCommand = new RelayCommand(async (_) => await ExecuteStartInstantRoom());
        }

        #endregion

        #region Methods

        /// <summary>
        /// Navigate to a new video consultation
        /// </summary>
        private async Task ExecuteCreateVideoConsultation()
        {
            // Fire event to create a video consultation
            CreateVideoConsultation?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Start an instant video room
        /// </summary>
        private async Task ExecuteStartInstantRoom()
        {
            // Fire event to start an instant room
            StartInstantRoom?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
