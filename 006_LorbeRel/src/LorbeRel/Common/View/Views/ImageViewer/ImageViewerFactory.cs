/*
 * Gives each attachment request a fresh image viewer view model from the injected factory and
 * starts its load before returning it, for both an attachment that is shown and one that is
 * downloaded.
 */
using System;
using TordeNia.Widget.ViewModels.ImageViewer;
using TordeNia.Widget.ViewModels.InTray;

namespace TordeNia.Widget.Views.ImageViewer
{
    /// <summary>
    /// Creates the view model of the image viewer for an attachment, and starts fetching the image.
    /// </summary>
    public class ImageViewerFactory : IImageViewerFactory
    {
        private readonly Func<ImageViewerViewModel> _viewModelFactory;

        public ImageViewerFactory(Func<ImageViewerViewModel> viewModelFactory)
        {
            _viewModelFactory = viewModelFactory;
        }

        /// <summary>
        /// Load is called before the view model is returned, so the caller receives it already
        /// given its request.
        /// </summary>
        public IImageViewerViewModel Get(GetMessageAttachmentRequest request)
        {
            var viewModel = _viewModelFactory();
            viewModel.Load(request);
            return viewModel;
        }

        public IImageViewerViewModel Get(GetMessageAttachmentRequestAsDownload request)
        {
            var viewModel = _viewModelFactory();
            viewModel.Load(request);
            return viewModel;
        }
    }
}
