using System;
using System.Collections.Generic;

using TordeNia.DataAccess.InTray;
using TordeNia.Widget.DataAccess.InTray;

namespace TordeNia.Widget.Common.Data
{
    public readonly struct Conversation : IConversation
    {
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
