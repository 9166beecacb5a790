using System;

using TordeNia.DataAccess.InTray;
using TordeNia.Widget.BuddyCommon;

namespace TordeNia.Widget.Common.Data
{
    public class ConversationStatusChangeLogEntry
    {
        public ConversationStatusChangeLogEntry(IConversationStatusChangeLogSource source)
        {
            Clinician = new BuddyPerson(
                id: source.UpdatedById,
                firstName: source.UpdatedByFirstName,
                lastName: source.UpdatedByLastName,
                title: source.UpdatedByTitle);

            ChangeTime = source.UpdatedTimestamp;
            NewStatus = source.ConversationStatus;
        }

        public IBuddyPerson Clinician { get; }
        public DateTime ChangeTime { get; }
        public ConversationStatus NewStatus { get; }
    }
}
