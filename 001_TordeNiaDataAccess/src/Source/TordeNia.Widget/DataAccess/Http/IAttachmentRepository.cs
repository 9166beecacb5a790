/*
 * Asynchronous attachment operations: uploading a file to a message by message id, or uploading
 * one for a clinician email, and resolving the path of, or downloading, an attachment described by
 * a GetMessageAttachmentRequest.
 */
using TordeNia.Widget.ViewModels.InTray;
using System.IO;
using System.Threading.Tasks;

namespace TordeNia.Widget.DataAccess.Http
{
    public interface IAttachmentRepository
    {
        Task UploadAsync(string messageId, FileInfo info);
        Task UploadFileForClinicianEmailAsync(string messageId, FileInfo info);
        Task<string> GetAttachmentPathAsync(GetMessageAttachmentRequest request);
        Task DownloadAttachmentAsync(GetMessageAttachmentRequest request);
    }
}
