namespace TordeNia.Widget.TargetSystems.SystmOne
{
    /// <summary>
    /// Each value equals its own field name through nameof, so renaming a field also changes the
    /// string it holds.
    /// </summary>
    public static class SystmOneFunctions
    {
        public static readonly string GetOrganisationMetaData = nameof(GetOrganisationMetaData);

        /// <summary>
        /// Returns the current activity for the user account.
        /// </summary>
        public static readonly string GetCurrentActivity = nameof(GetCurrentActivity);
        public static readonly string GetPatientRecord = nameof(GetPatientRecord);

        /// <summary>
        /// Returns a document for the client.
        /// </summary>
        public static readonly string GetDocument = nameof(GetDocument);

        public static readonly string UpdatePatientRecord = nameof(UpdatePatientRecord);        
    }
}
