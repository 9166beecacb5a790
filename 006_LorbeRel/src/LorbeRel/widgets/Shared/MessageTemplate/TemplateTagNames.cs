/*
 * Angle-bracket placeholder tags for patient and practice fields that template text may contain.
 */
namespace TordeNia.Widget.MessageTemplates
{
    public static class TemplateTagNames
    {
        public const string FirstName = "<firstname>";
        public const string FirstName2 = "<firstname2>";
        public const string Surname = "<surname>";
        /// <summary>
        /// These two tags differ only in letter case, so an ordinal, case-sensitive match treats
        /// them as distinct strings.
        /// </summary>
        public const string NHSnumber = "<NHSnumber>";
        public const string NHSnumberLowercase = "<nhsnumber>";
        public const string PracticeName = "<practicename>";
        public const string Title = "<title>";
    }
}
