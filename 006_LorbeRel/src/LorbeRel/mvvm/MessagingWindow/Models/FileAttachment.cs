/*
 * Wraps a FileInfo and derives display text from it: the name without extension, the size in whole
 * kilobytes and the upper-case extension. Each derived property, and ToString, returns null until
 * AttachmentInfo is set. Every instance gets a new Guid as Id when constructed.
 */
using System;
using System.IO;

namespace TordeNia.Widget.MessagingWindow
{
    public class FileAttachment : IAttachment, IFileSystemAttachment
    {
        public FileAttachment()
        {
            Id = Guid.NewGuid();
        }

        public Guid Id { get; }

        public override string ToString() => AttachmentInfo?.Name;
        public FileInfo AttachmentInfo { get; set; }

        public string AttachmentFileName
        {
            get
            {
                return AttachmentInfo != null
                    ? Path.GetFileNameWithoutExtension(AttachmentInfo.Name)
                    : null;
            }
        }

        public string AttachmentSizeText
        {
            get
            {
                // Integer division truncates the size, so 1536 bytes shows as "1 kb" and anything
                // under 1024 bytes shows as "0 kb".
                return AttachmentInfo != null 
                    ? $"{AttachmentInfo.Length / 1024} kb" 
                    : null;
            }
        }

        public string AttachmentTypeText
        {
            get
            {
                // TrimStart strips the leading dot, so ".pdf" becomes "PDF".
                return AttachmentInfo != null 
                    ? AttachmentInfo.Extension.TrimStart('.').ToUpper() 
                    : null;
            }
        }
    }
}
