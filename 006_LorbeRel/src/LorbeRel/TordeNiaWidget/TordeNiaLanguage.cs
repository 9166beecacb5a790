namespace TordeNia.ClinicalSystems.Tpp
{
    /// <summary>
    /// Texts the toolbar shows when its background work stops.
    /// </summary>
    public static class TordeNiaLanguage
    {
        /// <summary>
        /// Shown just before the toolbar closes, asking the user to restart it.
        /// </summary>
        public const string StoppedFollowingClinicalSystem = "The toolbar stopped following the clinical system and will close. Please start it again";

        public const string ClosingProblems = "Closing problems";
    }
}
