/*
 * Holds the toolbar's fixed texts and its two phone icons. The text properties return constant
 * strings. Each icon property reads a named embedded resource from this assembly and builds a new
 * Icon on every access, so callers get a separate instance each time.
 */
using System.Drawing;

namespace TordeNia.Widget.Properties
{
    /// <summary>
    /// The application's embedded resources.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The name passed here must match the manifest resource name exactly, because
        /// GetManifestResourceStream finds the resource by that name.
        /// </summary>
        internal static Icon Phone_icon => LoadIcon("Phone_icon.ico");

        internal static Icon Phone_icon_dark => LoadIcon("Phone_icon_dark.ico");

        internal static string TordeNia_Warning => "OK";

        internal static string Login_Failed_NHSMail_Login_Text => "Signing in with NHSmail did not succeed. Please try again, or sign in with your talnoVik user name and password.";

        /// <summary>
        /// This text ends in a colon and a space, so it reads as the start of a sentence with a
        /// reason after it; the explanation text below starts with a full stop to close that
        /// sentence.
        /// </summary>
        internal static string Login_Failed_NHSMail_Login_Text_Detail => "Signing in with NHSmail did not succeed: ";

        internal static string Login_Failed_NHSMail_Login_Text_Detail_Explanation => ". Please try again, or sign in with your talnoVik user name and password.";

        /// <summary>
        /// This header and the footer below are the two ends of a small HTML page: the header opens
        /// a paragraph, and the footer closes it and adds a second paragraph.
        /// </summary>
        internal static string Login_Failed_NHSMail_Login_HTML_Message_Header => "<html><head><title>talnoVik</title></head><body><p>";

        internal static string Login_Failed_NHSMail_Login_HTML_Message_Footer => "</p><p>You can close this page.</p></body></html>";
        internal static string PrimeCare => "Prime care";
        internal static string Appointment => "Appointment";
        internal static string Procedure => "Procedure";
        internal static string FailedLoadStaffMessage => "The clinicians for this slot type could not be loaded.";
        internal static string SelfBookingNameIsMissingErrorMessage => "Choose a slot type";
        internal static string SelfBookingZeroSlotErrorMessage => "There are no free slots of this type";
        internal static string SelfBookingSensitiveSlotErrorMessage => "Sensitive slot types cannot be offered for self-booking";
        internal static string SelfBookingSelectAppointmentTypeMessage => "Choose an appointment type";
        internal static string AddToView => "Add the self-book link to the message";

        /// <summary>
        /// Opens the stream for the named resource and creates the Icon from it inside a using
        /// block, so the stream is disposed as soon as the Icon has been built.
        /// </summary>
        private static Icon LoadIcon(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream(name))
            {
                return new Icon(stream);
            }
        }
    }
}
