/*
 * Holds the fixed texts of the template management window as compile-time constants: its title,
 * load and lookup failure messages, an unsaved-changes prompt, and Yes and No answers.
 */
namespace TordeNia.Widget.messages
{
    /// <summary>
    /// Texts of the template management window.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Because these are const, their values are copied into each assembly that uses them at
        /// compile time, so changing one needs those assemblies rebuilt.
        /// </summary>
        public const string RiskTemplates = "Patient questionnaires";

        public const string CannotLoadTemplates = "Sorry, the templates could not be loaded.";

        public const string TemplateManagement = "Template management";

        public const string CouldNotFindSelectedTemplate = "The selected template could not be found.";

        public const string UnableToRetrieveTheSelectedTemplate = "Unable to retrieve the selected template. Please try again.";

        public const string TemplateIsNotSavedProceed = "The template has not been saved. Do you want to continue without saving?";

        public const string Yes = "Yes";

        public const string No = "No";
    }
}
