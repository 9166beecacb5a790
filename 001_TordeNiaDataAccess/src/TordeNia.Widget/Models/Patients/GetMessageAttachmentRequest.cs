/*
 * Immutable request values naming a message attachment to fetch, set once through their
 * constructors and unchangeable afterwards.
 */
namespace TordeNia.Widget.ViewModels.InTray
{
    /// <summary>
    /// Short form with only the attachment name and id; default(...) leaves both null.
    /// </summary>
    public readonly struct GetMessageAttachmentRequestAsDownload
    {
        public GetMessageAttachmentRequestAsDownload(string attachmentName, string id)
        {
            AttachmentName = attachmentName;
            Id = id;
        }
        public string AttachmentName { get; }
        public string Id { get; }
    }

    /// <summary>
    /// Full form that also carries the message and patient ids; the constructor assigns each
    /// argument unchecked, so null values pass straight through.
    /// </summary>
    public readonly struct GetMessageAttachmentRequest
    {
        public GetMessageAttachmentRequest(string attachmentName, string id, string messageId, string patientId)
        {
            AttachmentName = attachmentName;
            Id = id;
            MessageId = messageId;
            PatientId = patientId;
        }

        public string AttachmentName { get; }

        public string Id { get; }

        public string MessageId { get; }

        public string PatientId { get; }
    }
}
