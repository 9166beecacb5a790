/*
 * Describes a staff entry and its slot counts read from JSON, and derives how many slots remain
 * open.
 */
namespace TordeNia.DataAccess.Selfbook
{
    using Newtonsoft.Json;

    public class SelfbookSlotStaff
    {
        [JsonProperty("csid")]
        public int Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("firstName")]
        public string Forename { get; set; }

        [JsonProperty("lastName")]
        public string Surname { get; set; }

        [JsonProperty("slots")]
        public int Slots { get; set; }

        [JsonProperty("booked")]
        public int SlotsBooked { get; set; }

        /// <summary>
        /// This is capacity minus bookings: 5 slots with 2 booked gives 3, and overbooking gives a
        /// negative value.
        /// </summary>
        public int AvailableSlots => Slots - SlotsBooked;

        public bool AnySlotsAvailable => AvailableSlots > 0;
    }
}
