/*
 * Wraps one audited message source in a read-only struct. The author type is translated through
 * MessageAuthorTypeFactory and the text filing status through GetFilingStatus into enums.
 * Attachments and the optional patient-record log entry are wrapped, and the delivery, read and
 * assignment fields are copied unchanged. IsAddedToPatientRecord is derived from the translated
 * filing status.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TordeNia.DataAccess.Data;
using TordeNia.Widget.DataAccess.InTray;

namespace TordeNia.Widget.Common.Data
{
    public readonly struct ConversationMessage
    {
        public ConversationMessage(IAuditedConversationMessageSource source)
        {
            Id = source.Id;
            MessageText = source.MessageText;
            AuthorType = MessageAuthorTypeFactory.Get(source.AuthorType);
            AuthorFirstName = source.AuthorFirstName;
            AuthorLastName = source.AuthorLastName;
            AuthorTitle = source.AuthorTitle;
            CreatedAt = source.CreatedAt;
            SentAt = source.SentAt;
            FilingStatus = GetFilingStatus(source.FilingStatus);
            // source.Attachments must be non-null; the attachments are wrapped and fixed in an
            // array at construction.
            Attachments = source.Attachments.Select(a => new MessageAttachment(a)).ToArray();
            // A missing log stays null rather than becoming an empty entry, so readers must
            // null-check PatientRecordUpdateLog.
            PatientRecordUpdateLog = source.AddedToPatientRecordLog == null ? null : new PatientRecordUpdateLogEntry(source.AddedToPatientRecordLog);
            RecipientPhoneNumber = source.RecipientPhoneNumber;
            RecipientEmailAddress = source.RecipientEmailAddress;
            SentViaChannel = source.SentViaChannel;
            DeliveryStatus = source.DeliveryStatus;
            DeliveryTime = source.DeliveryTime;
            ReadById = source.ReadById;
            ReadByName = source.ReadByName;
            ReadTime = source.ReadTime;
            Assigned = source.Assigned;
        }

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

        /// <summary>
        /// True only for Filed; Filing, NotFiled and Unknown all give false.
        /// </summary>
        public bool IsAddedToPatientRecord => FilingStatus == MessageFilingStatus.Filed;

        // the backend's clinicalRecordStatus values, as InTrayRequestHelper sends them
        private static MessageFilingStatus GetFilingStatus(string status)
        {
            // Matching is exact and case-sensitive: "Saved", " saved" or a null status falls to
            // default and gives Unknown, as does any value not listed here.
            switch (status)
            {
                case "not saved":
                    return MessageFilingStatus.NotFiled;
                case "saving":
                    return MessageFilingStatus.Filing;
                case "saved":
                    return MessageFilingStatus.Filed;
                default:
                    return MessageFilingStatus.Unknown;
            }
        }
    }
}
