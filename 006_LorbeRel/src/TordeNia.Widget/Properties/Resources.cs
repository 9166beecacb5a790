using System.Drawing;

namespace TordeNia.Widget.Properties
{
    /// <summary>
    /// The application's embedded resources.
    /// </summary>
    internal static class Resources
    {
        internal static Icon Phone_icon => LoadIcon("Phone_icon.ico");

        internal static Icon Phone_icon_dark => LoadIcon("Phone_icon_dark.ico");

        internal static string PrimeCare => "Prime care";
        internal static string Appointment => "Appointment";
        internal static string Procedure => "Procedure";
        internal static string FailedLoadStaffMessage => "The clinicians for this slot type could not be loaded.";
        internal static string SelfBookingNameIsMissingErrorMessage => "Choose a slot type";
        internal static string SelfBookingZeroSlotErrorMessage => "There are no free slots of this type";
        internal static string SelfBookingSensitiveSlotErrorMessage => "Sensitive slot types cannot be offered for self-booking";
        internal static string SelfBookingSelectAppointmentTypeMessage => "Choose an appointment type";
        internal static string AddToView => "Add the self-book link to the message";

        private static Icon LoadIcon(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream(name))
            {
                return new Icon(stream);
            }
        }
    }
}
