/*
 * Builds an immutable view of one conversation from an IConversationSource. Patient identity
 * fields are copied from source.Patient, and messages and status-change entries are each wrapped
 * and materialised into arrays. The video call, PQ, read, resend, reset and self-book values are
 * taken over as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TordeNia.DataAccess.InTray;
using TordeNia.Widget.DataAccess.InTray;

namespace TordeNia.Widget.Common.Data
{
    public readonly struct Conversation : IConversation
    {
        public Conversation(IConversationSource source)
        {
            // source and source.Patient must be non-null, or a NullReferenceException is thrown
            // here before any property is set.
            PatientClinicalSystemId = source.Patient.ClinicalSystemId;
            PatientNhsNumber = source.Patient.NhSNumber;
            PatientDateOfBirth = source.Patient.DateOfBirth;
            PatientGender = source.Patient.Gender;
            // ToArray enumerates each source sequence once, now; later reads of Messages or
            // StatusChangeLog do not go back to the source.
            Messages = source.Messages.Select(m => new ConversationMessage(m)).ToArray();
            StatusChangeLog = source.StatusChangeLog.Select(e => new ConversationStatusChangeLogEntry(e)).ToArray();
            VideoCall = source.VideoCall;
            PqDetails = source.PqDetails;
            IsRead = source.IsRead;
            ResendAllowed = source.ResendAllowed;
            ResendMessage = source.ResendMessage;
            ResetAllowed = source.ResetAllowed;
            ResetMessage = source.ResetMessage;
            Selfbook = source.Selfbook;
        }

        public string PatientClinicalSystemId { get; }
        public string PatientNhsNumber { get; }
        public DateTime PatientDateOfBirth { get; }
        public string PatientGender { get; }

        public IEnumerable<ConversationMessage> Messages { get; }
        public IEnumerable<ConversationStatusChangeLogEntry> StatusChangeLog { get; }
        public VideoCall VideoCall { get; }
        public PqDetails PqDetails { get; }

        public bool IsRead { get; }

        public bool ResendAllowed { get; }
        public string ResendMessage { get; }

        public bool ResetAllowed { get; }
        public string ResetMessage { get; }
        public ConversationSelfbook Selfbook { get; }
    }
}
