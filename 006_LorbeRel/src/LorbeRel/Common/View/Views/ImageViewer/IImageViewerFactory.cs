/*
 * Declares a factory that returns an image viewer view model for either attachment request type,
 * view or download.
 */
using TordeNia.Widget.ViewModels.ImageViewer;
using TordeNia.Widget.ViewModels.InTray;

namespace TordeNia.Widget.Views.ImageViewer
{
    public interface IImageViewerFactory
    {
        IImageViewerViewModel Get(GetMessageAttachmentRequest request);

        IImageViewerViewModel Get(GetMessageAttachmentRequestAsDownload request);
    }
}
