/*
 * Holds only string constants: the two unsaved-changes texts and six template tags, each followed
 * by a constant of the same name with a Desc suffix that holds the text explaining it.
 */
namespace TordeNia.Widget.MessageTemplates
{
    /// <summary>
    /// Texts of the template management window: the tags a template body can hold and the unsaved-changes question.
    /// </summary>
    public static class Environment
    {
        /// <summary>
        /// Put as a yes-or-no question, unlike the short phrase on the next line.
        /// </summary>
        public const string TemplateExitUnsavedChangesQuestion = "The template has unsaved changes. Do you want to leave it without saving?";
        public const string TemplateSelectUnsavedChangesWarning = "Leave without saving";

        /// <summary>
        /// Every tag is a lower-case word in square brackets, with no spaces.
        /// </summary>
        public const string Tag_Name = "[name]";
        public const string Tag_NameDesc = "The patient's name";
        public const string Tag_DateTime = "[datetime]";
        public const string Tag_DateTimeDesc = "The date";
        public const string Tag_Session = "[session]";
        public const string Tag_SessionDesc = "The session";
        public const string Tag_GpName = "[gpname]";
        public const string Tag_GpNameDesc = "The patient's GP";
        public const string Tag_PracticeName = "[practicename]";
        public const string Tag_PracticeNameDesc = "The practice's name";
        public const string Tag_PhoneNumber = "[phonenumber]";
        /// <summary>
        /// This is the only description that says the value is filled in at send time.
        /// </summary>
        public const string Tag_PhoneNumberDesc = "The number to call, filled in when the message is sent";
    }
}
