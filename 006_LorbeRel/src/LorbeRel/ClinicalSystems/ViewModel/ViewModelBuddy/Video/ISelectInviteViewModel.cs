/*
 * Declares a bindable view model that reports the user's choice through two events: a video
 * consultation or an instant room.
 */
using TordeNia.Widget.Common.ViewModels;
using System;
using System.ComponentModel;

namespace TordeNia.Widget.Video
{
    public interface ISelectInviteViewModel : IViewModel, INotifyPropertyChanged
    {
        event EventHandler CreateVideoConsultation;
        event EventHandler StartInstantRoom;
    }
}
