/*
 * Exception carrying an attachment's name, set by its constructor, so handlers can report which
 * attachment.
 */
using System;

namespace TordeNia.Common.Exceptions
{
    public class AttachmentTooLargeException : Exception
    {
        public AttachmentTooLargeException(string attachmentName)
        {
            AttachmentName = attachmentName;
        }

        public string AttachmentName { get; }
    }
}
