/*
 * Holds fixed values for the widget: default placement offsets, splash screen timings, consent
 * status labels with matching explanatory sentences for SMS, email and NHS App messages, and
 * appointment type keys.
 */
namespace TordeNia.Widget
{
    public class Constants
    {
        /// <summary>
        /// Default X and Y offsets for the widget, kept as whole numbers.
        /// </summary>
        public const int WIDGET_DEFAULT_OFFSET_X = 40;
        public const int WIDGET_DEFAULT_OFFSET_Y = 120;

        /// <summary>
        /// The interval is in milliseconds but the hidden time below is in seconds, so 1000 here
        /// equals 1 second against 3 seconds there.
        /// </summary>
        public const int SplashScreenDisplayIntervalInMilliseconds = 1000;
        public const double SplashScreenProgressHiddenTimeInSeconds = 3;
        public const string NONE_AVAILABLE = "None available";
        /// <summary>
        /// Each of the three consent labels has one matching sentence per message channel below.
        /// </summary>
        public const string CONSENT_NOT_KNOWN = "Not known";
        public const string CONSENT_OPT_IN = "Opted in";
        public const string CONSENT_OPT_OUT = "Opted out";
        public const string SMS_CONSENT_NOT_KNOWN_TEXT = "The clinical system holds no record of the patient's consent to text messages.";
        public const string SMS_CONSENT_OPT_IN_TEXT = "The patient has agreed to receive text messages.";
        public const string SMS_CONSENT_OPT_OUT_TEXT = "The patient has declined to receive text messages.";
        public const string EMAIL_CONSENT_NOT_KNOWN_TEXT = "The clinical system holds no record of the patient's consent to emails.";
        public const string EMAIL_CONSENT_OPT_IN_TEXT = "The patient has agreed to receive emails.";
        public const string EMAIL_CONSENT_OPT_OUT_TEXT = "The patient has declined to receive emails.";
        public const string NHS_CONSENT_NOT_KNOWN_TEXT = "The clinical system holds no record of the patient's consent to NHS App messages.";
        public const string NHS_CONSENT_OPT_IN_TEXT = "The patient has agreed to receive NHS App messages.";
        public const string NHS_CONSENT_OPT_OUT_TEXT = "The patient has declined to receive NHS App messages.";

        /// <summary>
        /// Groups the appointment type keys, all in lower case.
        /// </summary>
        public class SelfbookConstant
        {
            public const string APPOINTMENT_TYPE_PRIME_CARE = "primecare";
            public const string APPOINTMENT_TYPE_APPOINTMENT = "appointment";
            public const string APPOINTMENT_TYPE_PROCEDURE = "procedure";
        }
    }
}
