/*
 * Gets an image's local file path from one of two repositories and reports a waiting flag while it
 * loads. Message attachments go through the attachment repository, and download requests go
 * through the file repository. Each Load replaces Initialized with the new task, so callers await
 * Initialized to learn when ImageFilePath has been set or that loading failed.
 */
using System;
using System.Threading.Tasks;
using TordeNia.DataAccess.File;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess.Http;
using TordeNia.Widget.ViewModels.InTray;

namespace TordeNia.Widget.ViewModels.ImageViewer
{
    /// <summary>
    /// An attached image as the image viewer shows it: fetched to the attachment cache, then shown from there.
    /// </summary>
    public class ImageViewerViewModel : ViewModelBase, IImageViewerViewModel
    {
        private readonly IAttachmentRepository _attachmentRepository;
        private readonly IFileRepository _fileRepository;
        private string _imageFilePath;
        private bool _isWaiting;

        public ImageViewerViewModel(IAttachmentRepository attachmentRepository, IFileRepository fileRepository)
        {
            _attachmentRepository = attachmentRepository;
            _fileRepository = fileRepository;
        }

        /// <summary>
        /// Initialized starts as a completed task, so awaiting it before any Load returns at once.
        /// </summary>
        public Task Initialized { get; private set; } = Task.CompletedTask;

        public string ImageFilePath
        {
            get => _imageFilePath;
            set => SetProperty(ref _imageFilePath, value);
        }

        public bool IsWaiting
        {
            get => _isWaiting;
            set => SetProperty(ref _isWaiting, value);
        }

        public double ZoomValue { get; } = 1;

        public void Load(GetMessageAttachmentRequest request)
        {
            // LoadAsync runs up to its first await straight away, so IsWaiting is already true
            // when Load returns.
            Initialized = LoadAsync(() => _attachmentRepository.GetAttachmentPathAsync(request));
        }

        public void Load(GetMessageAttachmentRequestAsDownload request)
        {
            Initialized = LoadAsync(() => _fileRepository.GetFilePathAsync(request));
        }

        /// <summary>
        /// IsWaiting is cleared in the finally block even when the fetch throws. In that case the
        /// exception goes to the Initialized task and ImageFilePath keeps its earlier value.
        /// </summary>
        private async Task LoadAsync(Func<Task<string>> getImageFilePath)
        {
            IsWaiting = true;

            try
            {
                ImageFilePath = await getImageFilePath();
            }
            finally
            {
                IsWaiting = false;
            }
        }
    }
}
