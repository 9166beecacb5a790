/*
 * Declares a bindable view model for joining a video call. Initialize supplies the IVideoSession
 * that VideoSessionData exposes, two commands copy its link or join the call, and flags report
 * copy-link state.
 */
using System.ComponentModel;
using System.Windows.Input;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.DataAccess.Video;

namespace TordeNia.Widget.Video
{
    public interface IJoinCallViewModel : IViewModel, INotifyPropertyChanged
    {
        bool IsLinkCopied { get;}
        bool IsCopyLinkBannerVisible { get; }
        bool IsCopyLinkTooltipEnabled { get; set; }
        ICommand CopyLinkCommand { get; }
        ICommand JoinCallCommand { get; }
        IVideoSession VideoSessionData { get; }

        void Initialize(IVideoSession videoSessionData);
    }
}
