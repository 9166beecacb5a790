/*
 * Declares the read-only shape of one conversation message as the widget reads it: text, author,
 * timestamps, filing state, attachments, recipient and delivery details, read receipt and
 * assignment. The audited variant adds a patient-record log entry on top of the same members.
 */
using TordeNia.DataAccess.Data;
using TordeNia.Widget.DataAccess.InTray;
using System;

namespace TordeNia.Widget.Common.Data
{
    public enum MessageAuthorType
    {
        Clinician,
        Patient,
        BpPq
    }
    public enum MessageFilingStatus
    {
        Unknown,
        NotFiled,
        Filing,
        Filed
    }

    public interface IConversationMessageSource
    {
        string Id { get; }
        string MessageText { get; }
        /// <summary>
        /// Author type and filing status are plain strings here, so any mapping onto
        /// MessageAuthorType or MessageFilingStatus happens outside this interface.
        /// </summary>
        string AuthorType { get; }
        string AuthorTitle { get; }
        string AuthorFirstName { get; }
        string AuthorLastName { get; }
        DateTime CreatedAt { get; }
        /// <summary>
        /// Nullable, unlike CreatedAt, so a message can exist with no send time.
        /// </summary>
        DateTime? SentAt { get; }
        string FilingStatus { get; }
        AttachmentSource[] Attachments { get; }
        string RecipientPhoneNumber { get; }
        string RecipientEmailAddress { get; }
        string SentViaChannel { get; }
        string DeliveryStatus { get;  }
        DateTime? DeliveryTime { get; }
        int? ReadById { get; }
        string ReadByName { get; }
        DateTime? ReadTime { get; }
        Assigned Assigned { get;  }
    }

    public interface IAuditedConversationMessageSource : IConversationMessageSource
    {
        AddedToPatientLogEntrySource AddedToPatientRecordLog { get; }
    }
}
