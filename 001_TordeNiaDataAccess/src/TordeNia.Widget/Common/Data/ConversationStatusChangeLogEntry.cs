/*
 * Records one status change of a conversation from a change-log source: the clinician who made it,
 * when it happened and the new status.
 */
using System;

using TordeNia.DataAccess.InTray;
using TordeNia.Widget.BuddyCommon;

namespace TordeNia.Widget.Common.Data
{
    public class ConversationStatusChangeLogEntry
    {
        public ConversationStatusChangeLogEntry(IConversationStatusChangeLogSource source)
        {
            // The clinician's name fields become a BuddyPerson, so a null title reads back as an
            // empty string.
            Clinician = new BuddyPerson(
                id: source.ClinicianId,
                firstName: source.FirstName,
                lastName: source.LastName,
                title: source.Title);

            ChangeTime = source.ChangedAt;
            NewStatus = source.NewStatus;
        }

        public IBuddyPerson Clinician { get; }
        public DateTime ChangeTime { get; }
        public ConversationStatus NewStatus { get; }
    }
}
