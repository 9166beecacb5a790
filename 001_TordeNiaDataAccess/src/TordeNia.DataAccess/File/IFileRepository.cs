/*
 * Downloads an attachment, or resolves its file path, from a
 * GetMessageAttachmentRequestAsDownload.
 */
using TordeNia.Widget.ViewModels.InTray;
using System.IO;
using System.Threading.Tasks;

namespace TordeNia.DataAccess.File
{
    public interface IFileRepository
    {
        Task DownloadFileAsync(GetMessageAttachmentRequestAsDownload request);
        Task<string> GetFilePathAsync(GetMessageAttachmentRequestAsDownload request);
    }
}
