/*
 * Two Response subclasses that bind a JSON "results" array to typed lists, one of
 * SelfbookSlotStaff and one of SlotType.
 */
using TordeNia.DataAccess.Selfbook;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TordeNia.Widget.talnoVikApi
{
    public class GetSelfbookSlotStaffResponse : Response
    {
        [JsonProperty("results")]
        public List<SelfbookSlotStaff> Result { get; set; }
    }

    public class GetSelfbookSlotTypesResponse : Response
    {
        [JsonProperty("results")]
        public List<SlotType> Result { get; set; }
    }
}
