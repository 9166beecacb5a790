/*
 * Pairs an appointment type's display text with its underlying value.
 */
namespace TordeNia.DataAccess.Selfbook
{
    public class SelfbookAppointmentType
    {
        public string DisplayText { get; set; }
        public string Value { get; set; }
    }
}
