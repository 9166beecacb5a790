using System.Windows.Input;

namespace TordeNia.Widget.ViewModels.InTray
{
    /// <summary>
    /// Interface for Attachment view model that is shared with clinical systems.
    /// Refer to AttachmentViewModel for indivudal properties descriptions. 
    /// </summary>
    public interface IAttachmentViewModel
    {
        /// <summary>
        /// Id is a string here, while the Triage interface of the same name uses a Guid; the two
        /// are not interchangeable.
        /// </summary>
        string Id { get; }

        string FileName { get; }

        long AttachmentSizeInBytes { get; }

        string Status { get; }

        string MessageId { get; }

        string PatientId { get; }

        bool IsExpired { get; }

        ICommand ViewAttachmentCommand { get; }

        ICommand DownloadAttachmentCommand { get; }
    }
}
