/*
 * Records when a message was added to the patient record and by which clinician, built from an
 * added-to-record log source.
 */
using System;

using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.DataAccess.InTray;

namespace TordeNia.Widget.Common.Data
{
    public class PatientRecordUpdateLogEntry
    {
        public PatientRecordUpdateLogEntry(AddedToPatientLogEntrySource entry)
        {
            FilingTime = entry.AddedToRecordTime;
            
            // No title is passed, so Clinician.Title is empty.
            Clinician = new BuddyPerson(
                id: entry.ClinicianId,
                firstName: entry.ClinicianFirstName,
                lastName: entry.ClinicianLastName);
        }

        public IBuddyPerson Clinician { get; }
        public DateTime FilingTime { get; }
    }
}
