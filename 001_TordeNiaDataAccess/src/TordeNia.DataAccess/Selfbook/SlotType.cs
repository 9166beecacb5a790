/*
 * Describes a slot type and its capacity and bookings read from JSON, and derives the remaining
 * availability.
 */
namespace TordeNia.DataAccess.Selfbook
{
    using Newtonsoft.Json;

    public class SlotType
    {
        public int Id { get; set; }

        [JsonProperty("slotType")]
        public string Type { get; set; }

        public string FriendlyName { get; set; }

        [JsonProperty("slotsAvailable")]
        public int TotalSlotsAvailable { get; set; }

        [JsonProperty("booked")]
        public int Booked { get; set; }

        [JsonProperty("sensitive")]
        public bool? IsSensitive { get; set; }

        /// <summary>
        /// For example, 10 available minus 4 booked leaves 6; AnySlotsAvailable is false at zero or
        /// below.
        /// </summary>
        public int SlotsAvailable => TotalSlotsAvailable - Booked;

        public bool AnySlotsAvailable => SlotsAvailable > 0;
    }
}
