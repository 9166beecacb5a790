namespace TordeNia.Common.GlobalConstants
{
    /// <summary>
    /// Texts shown when the backend does not find one patient for the clinical system's id.
    /// </summary>
    public static class UserfriendlyNonSuccessMessages
    {
        public const string MultipleLinksFromClinicalSystem = "More than one talnoVik patient is linked to this patient in the clinical system.";

        public const string LinkHasBeenDeleted = "The link between this patient and talnoVik has been deleted.";
    }
}
