/*
 * Fixed English texts for the states a clinical system reports. Each property returns the same
 * literal on every read, with no lookup by culture or resource file.
 */
namespace TordeNia.Widget.Resources
{
    /// <summary>
    /// Texts shown for the states a clinical system reports.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Each text is a full sentence without a closing full stop, unlike the fragments in
        /// ClinicalSystemState that follow a system name.
        /// </summary>
        public static string I_Targetstate_Notfound => "The clinical system was not found";
        public static string I_Targetstate_Notvisible => "The clinical system is not visible";
        public static string I_Targetstate_Initializing => "The clinical system is starting";
        public static string I_Targetstate_Uninitializing => "The clinical system is closing";
        public static string I_Targetstate_Structurechanged => "The clinical system screen has changed";
        public static string I_Targetstate_Patientselectstarted => "A patient is being selected";
        public static string I_Targetstate_Patientselectended => "A patient has been selected";
        public static string I_Targetstate_Patientdetailscalled => "The patient details are open";
    }
}
