/*
 * Represents one message attachment in a WPF triage view: it describes the file by size and
 * extension-derived type, and exposes view and download commands gated by the Status string.
 * Downloading goes through the injected orchestrator, then sets Status to "Downloaded", which
 * flips both command guards. Viewing shows images in a modal window, and any other type falls back
 * to downloading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using TordeNia.Common;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.ImageViewer;
using TordeNia.Widget.Views.ImageViewer;

namespace TordeNia.Widget.ViewModels.InTray.Triage
{
    public class AttachmentViewModel : ViewModelBase, IAttachmentViewModel
    {
        private readonly IInTrayOrchestrator _orchestrator;
        private readonly IImageViewerFactory _imageViewerFactory;

        /// <summary>
        /// Extensions are stored without the dot and compared case-sensitively, so "photo.PNG"
        /// counts as neither image nor document.
        /// </summary>
        private static readonly IEnumerable<string> ImageExtensions = new[] { "jpg", "png", "gif", "tiff", "bmp" };
        private static readonly IEnumerable<string> DocumentExtensions = new[] { "txt", "doc", "docx", "pdf" };

        public AttachmentViewModel(IInTrayOrchestrator orchestrator, IImageViewerFactory imageViewerFactory, Window owningWindow)
        {
            //set anything from dependency injection first
            _orchestrator = orchestrator;
            _imageViewerFactory = imageViewerFactory;
            OwningWindow = owningWindow;


            // Both commands ignore their parameter.
            ViewAttachmentCommand = new RelayCommand(async _ => await ExecuteViewFileAsync(), CanExecuteViewFileCommand);
            DownloadAttachmentCommand = new RelayCommand(async _ => await ExecuteDownloadFileAsync(), CanExecuteDownloadAttachmentCommand);
        }

        public Guid Id { get; set; }
        public string FileName { get; set; }
        public long AttachmentSizeInBytes { get; set; }
        /// <summary>
        /// Integer division truncates, so 1500 bytes shows as "1KB" and anything under 1024 bytes
        /// as "0KB".
        /// </summary>
        public string SizeText => $"{AttachmentSizeInBytes / 1024}KB";
        public string FileTypeText
        {
            get
            {
                // GetExtension yields the extension with its leading dot, or an empty string when
                // there is none, which ends in "Binary File"; Substring(1) strips the dot before
                // lookup.
                var extn = Path.GetExtension(FileName);
                if (extn != string.Empty)
                {
                    var extnOnly = extn.Substring(1);
                    if (ImageExtensions.Contains(extnOnly))
                    {
                        return "Image File";
                    }
                    if (DocumentExtensions.Contains(extnOnly))
                    {
                        return "Document File";
                    }
                }
                return "Binary File";

            }
        }
        public string Status { get; set; }

        public ICommand ViewAttachmentCommand { get; }
        public ICommand DownloadAttachmentCommand { get; }
        public string MessageId { get; set; }
        public string PatientId { get; set; }
        public bool IsExpired { get; set; }

        private bool CanExecuteViewFileCommand(object parameter)
        {
            // Exact complement of the download guard, so a new attachment can be viewed only after
            // a download completes.
            var canView = Status == "Downloaded";
            return canView;
        }

        private async Task ExecuteViewFileAsync()
        {
            var request = new GetMessageAttachmentRequestAsDownload(FileName, Id.ToString());
            await OpenFileAsync(request);
        }

        private async Task ExecuteDownloadFileAsync()
        {
            await DownloadAttachmentAsync(new GetMessageAttachmentRequestAsDownload(FileName, Id.ToString()));
        }

        private bool CanExecuteDownloadAttachmentCommand(object parameter)
        {
            //if we have not started downloading then we can download it
            var canDownload = Status != "Downloaded";
            return canDownload;
        }

        public async Task OpenFileAsync(GetMessageAttachmentRequestAsDownload request)
        {
            // Images open without touching Status, while other types are downloaded again.
            if (IsImage(request))
            {
                ShowAttachedImage(request);
                return;
            }
            await DownloadAttachmentAsync(request);

        }
        private void ShowAttachedImage(GetMessageAttachmentRequestAsDownload request)
        {
            var imageViewer = new ImageViewerWindow(_imageViewerFactory.Get(request));
            imageViewer.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            imageViewer.Owner = OwningWindow;
            // ShowDialog blocks until the viewer closes, and CenterOwner centres it over
            // OwningWindow.
            imageViewer.ShowDialog();
        }

        public async Task DownloadAttachmentAsync(GetMessageAttachmentRequestAsDownload request)
        {

            await _orchestrator.DownloadFileAsync(request);
            // Set only after the orchestrator call completes, so if it throws, Status keeps its
            // old value.
            Status = "Downloaded";
            OnPropertyChanged(nameof(Status));
        }

        private bool IsImage(GetMessageAttachmentRequestAsDownload request)
        {
            // Tests the request's AttachmentName with a dotted suffix: "scan.jpg" matches,
            // "scan.jpeg" does not.
            return ImageExtensions.Any(extn => request.AttachmentName.EndsWith($".{extn}"));
        }
    }
}
