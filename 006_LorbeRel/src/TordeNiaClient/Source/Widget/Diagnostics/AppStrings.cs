/*
 * Constant user-facing texts for the diagnostics page, from a clinical system check to a sent-logs
 * confirmation.
 */
namespace TordeNia.Common.GlobalConstants
{
    /// <summary>
    /// Texts of the diagnostics page.
    /// </summary>
    public static class AppStrings
    {
        public const string CheckClinicalSystem = "Please check that your clinical system is running and that you are logged in to it.";

        public const string NoPatientSelected = "No patient is selected in your clinical system.";

        public const string TestingSuccessful = "Testing successful.";

        public const string PatientNotRegistered = "The selected patient is not registered with talnoVik.";

        /// <summary>
        /// The only text here without a closing full stop.
        /// </summary>
        public const string LogsSent = "Logs sent";

        public const string SupportWillBeInTouch = "Our support team will be in touch soon.";
    }
}
