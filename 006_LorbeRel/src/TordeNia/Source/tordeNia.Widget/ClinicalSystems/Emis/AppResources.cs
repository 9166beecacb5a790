namespace TordeNia.Widget
{
    /// <summary>
    /// Texts of the toolbar's windows.
    /// </summary>
    public static class AppResources
    {
        public const string ManagePatientQuestionnaireTemplates_NoResponse = "The patient questionnaire could not be opened. Please try again later.";
    }
}
