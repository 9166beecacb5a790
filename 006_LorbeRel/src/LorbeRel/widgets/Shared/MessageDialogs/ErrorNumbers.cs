/*
 * String constants holding error codes for self-booking slot, attachment, NHS advice, saving,
 * NHSmail login and care-summary failures. Because they are const, their values are compiled into
 * every assembly that references them, so changing one means rebuilding those callers.
 */
namespace TordeNia.Widget.MessageDialogs
{
    public static class ErrorNumbers
    {
        public const string ERROR_ATTACHING_SELFBOOK_SLOT = "3100";
        public const string ERROR_GETTING_ATTACHMENTS = "3101";
        public const string ATTACHMENT_TOO_LARGE = "3102";
        public const string ERROR_GETTING_NHS_ADVICE = "3103";
        public const string ERROR_SAVING_ATTACHMENTS = "3104";
        public const string ERROR_SAVING_TO_CLINICAL_SYSTEM = "3105";
        public const string ERROR_UNKNOWN_NHSMAIL_LOGIN_ERROR = "3110";
        public const string ERROR_GETTING_PATIENT_CARE_SUMMARY = "3200";
    }
}
