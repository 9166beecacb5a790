/*
 * Groups a list of clinicians under an id and a description, and implements IClinicianSearch as
 * Clinician does.
 */
using System.Collections.Generic;

namespace TordeNia.Widget.MessagingWindow
{
    public class ClinicianCategory : IClinicianSearch
    {
        public ClinicianCategory()
        {
        }

        public int Id { get; set; }
        public string Description { get; set; }

        public List<Clinician> Clinicians { get; set; }
    }
}
