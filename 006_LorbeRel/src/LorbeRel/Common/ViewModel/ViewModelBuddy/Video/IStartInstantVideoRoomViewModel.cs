/*
 * Declares a bindable view model whose single asynchronous operation starts an instant video room.
 */
using System.ComponentModel;
using System.Threading.Tasks;

using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.Video
{
    public interface IStartInstantVideoRoomViewModel : IViewModel, INotifyPropertyChanged
    {
        Task StartInstantRoomAsync();
    }
}
