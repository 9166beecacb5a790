/*
 * Declares an image viewer view model exposing an awaitable Initialized task, a settable image
 * path and waiting flag, and a read-only zoom value.
 */
using System.ComponentModel;
using System.Threading.Tasks;

using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.ViewModels.ImageViewer
{
    public interface IImageViewerViewModel : IViewModel, INotifyPropertyChanged
    {
        Task Initialized { get; }

        string ImageFilePath { get; set; }

        bool IsWaiting { get; set; }

        double ZoomValue { get; }
    }
}
