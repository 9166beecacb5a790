/*
 * Copies an attachment's id, file name, size in bytes, status text and expiry flag from its source
 * into read-only properties, with no validation or conversion.
 */
namespace TordeNia.Widget.Common.Data
{
    public class MessageAttachment
    {
        public MessageAttachment(IMessageAttachmentSource source)
        {
            Id = source.Id;
            FileName = source.FileName;
            FileSizeInBytes = source.FileSizeInBytes;
            Status = source.Status;
            IsExpired = source.IsExpired;
        }

        public string Id { get; }
        public string FileName { get; }
        public long FileSizeInBytes { get; }
        public string Status { get; }
        public bool IsExpired { get; }
    }
}
