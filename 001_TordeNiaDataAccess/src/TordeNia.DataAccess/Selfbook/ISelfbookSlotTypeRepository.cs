/*
 * Self-booking lookups: slot types and the staff for one slot type asynchronously, appointment
 * types synchronously.
 */
using TordeNia.Widget.talnoVikApi;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TordeNia.DataAccess.Selfbook
{
    public interface ISelfbookSlotTypeRepository
    {
        Task<GetSelfbookSlotTypesResponse> GetSelfbookSlotTypesAsync();
        /// <summary>
        /// Returns a list directly, with no Task, unlike its siblings.
        /// </summary>
        List<SelfbookAppointmentType> GetAppointmentTypes();
        Task<GetSelfbookSlotStaffResponse> GetSlotStaffAsync(
            string slotTypeId);
    }
}
