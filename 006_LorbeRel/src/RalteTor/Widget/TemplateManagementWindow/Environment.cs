namespace TordeNia.Widget.MessageTemplates
{
    /// <summary>
    /// Texts of the template management window: the tags a template body can hold and the unsaved-changes question.
    /// </summary>
    public static class Environment
    {
        public const string Obsolt_TemplateExitUnsavedChangesQuestion = "The template has unsaved changes. Do you want to leave it without saving?";
        public const string Obsolt_TemplateSelectUnsavedChangesWarning = "Leave without saving";

        public const string Obsolt_Tag_PatientTitleName = "[name]";
        public const string Obsolt_Tag_PatientTitleNameDesc = "The patient's name";
        public const string Obsolt_Tag_AppointmentDate = "[datetime]";
        public const string Obsolt_Tag_AppointmentDateDesc = "The date";
        public const string Obsolt_Tag_AppointmentTime = "[session]";
        public const string Obsolt_Tag_AppointmentTimeDesc = "The session";
        public const string Obsolt_Tag_AppointmentReason = "[gpname]";
        public const string Obsolt_Tag_AppointmentReasonDesc = "The patient's GP";
        public const string Obsolt_Tag_AppointmentDuration = "[practicename]";
        public const string Obsolt_Tag_AppointmentDurationDesc = "The practice's name";
        public const string Obsolt_Tag_PatientQuestionnaireDetails = "[phonenumber]";
        public const string Obsolt_Tag_CreateableOnSend = "The number to call, filled in when the message is sent";
    }
}
