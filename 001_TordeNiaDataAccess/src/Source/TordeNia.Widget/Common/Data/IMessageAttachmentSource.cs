/*
 * Metadata for one message attachment: id, file name, size in bytes, status text and an expiry
 * flag.
 */
namespace TordeNia.Widget.Common.Data
{
    public interface IMessageAttachmentSource
    {
        string Id { get; }
        string FileName { get; }
        long FileSizeInBytes { get; }
        string Status { get; }
        bool IsExpired { get; }
    }
}
