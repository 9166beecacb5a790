/*
 * Wraps one in-tray message attachment: it holds the identifiers needed to fetch it, derives
 * display text for its size and type, and exposes view and download commands that are both
 * disabled while IsExpired is true. Viewing builds a GetMessageAttachmentRequest from FileName,
 * Id, MessageId and PatientId, then sends image names to a modal viewer owned by OwningWindow and
 * everything else to the orchestrator's download. IsWaiting is raised for the length of each
 * download, and exceptions from either command end in an error dialog instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using TordeNia.Common;
using TordeNia.ClinicalSystems;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.MessageDialogs;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.ImageViewer;
using TordeNia.Widget.Views.ImageViewer;

namespace TordeNia.Widget.ViewModels.InTray
{
    public class AttachmentViewModel : ViewModelBase, IAttachmentViewModel
    {
        #region private props

        /// <summary>
        /// Both lists hold lower-case extensions and are matched case-sensitively, so ".JPG" or
        /// ".PDF" match neither list.
        /// </summary>
        private static readonly IEnumerable<string> ImageExtensions = new[] { ".jpeg", ".jpg", ".png", ".gif", ".bmp" };
        private static readonly IEnumerable<string> DocumentExtensions = new[] { ".pdf", ".docx", ".doc", ".xml" };

        #endregion

        private readonly IInTrayOrchestrator _orchestrator;
        private readonly IImageViewerFactory _imageViewerFactory;

        public AttachmentViewModel(
            IInTrayOrchestrator orchestrator, 
            IImageViewerFactory imageViewerFactory,
            Window owningWindow)
        {
            _orchestrator = orchestrator;
            _imageViewerFactory = imageViewerFactory;
            OwningWindow = owningWindow;

            ViewAttachmentCommand = new RelayCommand(
                async _ => await ExecuteViewAttachmentAsync(),
                CanExecuteViewAttachmentCommand);

            DownloadAttachmentCommand = new RelayCommand(
                async _ => await ExecuteDownloadAttachmentAsync(),
                CanExecuteDownloadAttachmentCommand);
        }

        #region IAttachmentViewModel Implementation

        public string Id { get; set; }

        public string FileName { get; set; }

        public long AttachmentSizeInBytes { get; set; }

        /// <summary>
        /// The division is on longs, so the fraction is dropped before formatting: 1536 bytes gives
        /// 1, shown as "1.00 KB", and anything under 1024 bytes shows "0.00 KB".
        /// </summary>
        public string SizeText => $"{(AttachmentSizeInBytes / 1024):F2} KB";

        public string FileTypeText
        {
            get
            {
                // GetExtension keeps the leading dot, so "scan.pdf" yields ".pdf" and matches the
                // document list; a name with no extension yields an empty string and falls through
                // to "Scanned Attachment".
                var extension = System.IO.Path.GetExtension(FileName);
                if (!string.IsNullOrEmpty(extension))
                {
                    var extn = extension;

                    if (ImageExtensions.Contains(extn))
                    {
                        return "Scanned Image";
                    }

                    if (DocumentExtensions.Contains(extn))
                    {
                        return "Scanned Document";
                    }
                }

                return "Scanned Attachment";
            }
        }

        public string Status { get; set; }

        public ICommand ViewAttachmentCommand { get; }

        public ICommand DownloadAttachmentCommand { get; }

        #endregion

        #region Converted to public props

        public string MessageId { get; set; }

        public string PatientId { get; set; }

        public bool IsExpired { get; set; }

        private bool _isWaiting;
        public bool IsWaiting
        {
            get => _isWaiting;
            // SetProperty on the base class stores the value and lets a bound busy indicator
            // follow each download.
            set => SetProperty(ref _isWaiting, value);
        }

        #endregion

        #region methods

        private bool CanExecuteViewAttachmentCommand(object parameter)
            => !IsExpired;

        private async Task ExecuteViewAttachmentAsync()
        {
            try
            {
                // The download command builds the same request with the same argument order, so
                // both commands fetch the same attachment.
                var request = new GetMessageAttachmentRequest(
                    FileName,
                    Id, 
                    MessageId, 
                    PatientId);

                await OpenAttachmentAsync(request);
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the user; the exception is not rethrown, so
                // the command's async delegate completes normally.
                DialogHandler.DisplayErrorMessage(AppConstants.ApplicationName, "Error viewing attachment", ex.Message, "", "Error", OwningWindow);
            }
        }

        private async Task ExecuteDownloadAttachmentAsync()
        {
            try
            {
                var request = new GetMessageAttachmentRequest(
                    FileName,
                    Id,
                    MessageId,
                    PatientId);

                await DownloadAttachmentAsync(request);
            }
            catch (Exception ex)
            {
                DialogHandler.DisplayErrorMessage(AppConstants.ApplicationName, "Error downloading attachment", ex.Message, "", "Error", OwningWindow);
            }
        }

        private bool CanExecuteDownloadAttachmentCommand(object parameter)
            => !IsExpired;

        public async Task OpenAttachmentAsync(GetMessageAttachmentRequest request)
        {
            // For example "xray.png" opens the viewer with no busy state, while "notes.pdf" goes
            // to download and sets IsWaiting for the duration.
            if (IsImage(request))
            {
                ShowAttachedImage(request);
            }
            else
            {
                await DownloadAttachmentAsync(request);
            }
        }

        private void ShowAttachedImage(GetMessageAttachmentRequest request)
        {
            //call the image window to show the result of this request
            var window = new ImageViewerWindow(_imageViewerFactory.Get(request));
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Owner must be set before ShowDialog for CenterOwner to place the viewer over the
            // owning window.
            window.Owner = OwningWindow;
            // ShowDialog blocks here until the viewer is closed.
            var result = window.ShowDialog();
        }

        public async Task DownloadAttachmentAsync(GetMessageAttachmentRequest request)
        {
            // Set before the await so the busy state covers the whole orchestrator call.
            IsWaiting = true;

            try
            {
                await _orchestrator.DownloadAttachmentAsync(request);
            }
            finally
            {
                // The finally clears the busy state even when the orchestrator throws; the
                // exception still reaches the caller's catch.
                IsWaiting = false;
            }
        }

        /// <summary>
        /// Whether this attachment can be displayed as an image
        /// </summary>
        private bool IsImage(GetMessageAttachmentRequest request)
        {
            // The check is a substring match on the whole name, so "report.png.pdf" counts as an
            // image because ".png" appears anywhere; the Format call just yields the extension
            // text.
            return ImageExtensions.Any(extn => request.AttachmentName.Contains(string.Format("{0}", extn)));
        }

        #endregion
    }
}
