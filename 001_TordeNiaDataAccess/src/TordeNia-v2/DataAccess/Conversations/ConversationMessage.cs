using System;
using System.Collections.Generic;

using TordeNia.DataAccess.Data;
using TordeNia.Widget.DataAccess.InTray;

namespace TordeNia.Widget.Common.Data
{
    public readonly struct ConversationMessage
    {
        public string Id { get; }

        public string MessageText { get; }

        public MessageAuthorType AuthorType { get; }

        public string AuthorFirstName { get; }
        public string AuthorLastName { get; }
        public string AuthorTitle { get; }

        public DateTime CreatedAt { get; }
        public DateTime? SentAt { get; }
        public MessageFilingStatus FilingStatus { get; }

        public IEnumerable<MessageAttachment> Attachments { get; }
        public PatientRecordUpdateLogEntry PatientRecordUpdateLog { get; }

        public string RecipientPhoneNumber { get; }
        public string RecipientEmailAddress { get; }

        public string SentViaChannel { get; }
        public string DeliveryStatus { get; }
        public DateTime? DeliveryTime { get; }

        public int? ReadById { get; }
        public string ReadByName { get; }
        public DateTime? ReadTime { get; }
        public Assigned Assigned { get; }
    }
}
