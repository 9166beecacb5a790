/*
 * Contract for a file-based attachment, internal by default because no access modifier is given: a
 * settable FileInfo plus read-only file name, size and type texts.
 */
using TordeNia.Widget.Common.ViewModels;
using System.IO;

namespace TordeNia.Widget.MessagingWindow
{
    interface IFileSystemAttachment
    {
        FileInfo AttachmentInfo { get; set; }
        string AttachmentFileName { get; }
        string AttachmentSizeText { get; }
        string AttachmentTypeText { get; }
    }
}
