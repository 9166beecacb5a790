using System;

using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.DataAccess.InTray;

namespace TordeNia.Widget.Common.Data
{
    public class PatientRecordUpdateLogEntry
    {
        public PatientRecordUpdateLogEntry(AddedToPatientLogEntrySource entry)
        {
            FilingTime = entry.FiledAt;
            
            Clinician = new BuddyPerson(
                id: entry.FiledById,
                firstName: entry.FiledByFirstName,
                lastName: entry.FiledByLastName);
        }

        public IBuddyPerson Clinician { get; }
        public DateTime FilingTime { get; }
    }
}
