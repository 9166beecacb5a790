/*
 * Extension methods on ISettingsProvider choose the content text, read code and read code term for
 * each kind of message: email triage outcome, email reply, SMS triage outcome, SMS conversation
 * and SMS marketing. Content text comes from the settings. Code and term come from the Coding
 * passed in; for those methods the settings argument goes unread. Both email kinds share the
 * outgoing email code. SMS conversation is the only kind using the incoming SMS code.
 */
namespace TordeNia.Widget.TargetSystems.Emis
{
    /// <summary>
    /// The texts and read codes a message is filed with: the texts from the settings, the read codes and their
    /// terms from the practice's coding.
    /// </summary>
    internal static class FilingSettings
    {
        /// <summary>
        /// Both email kinds file the same new-message description text.
        /// </summary>
        public static string GetEmailTriageOutcomeMessageContent(this ISettingsProvider settings) => settings.EmailNewMessageFilingDescription;
        public static string GetEmailReplyMessageContent(this ISettingsProvider settings) => settings.EmailNewMessageFilingDescription;
        /// <summary>
        /// SMS triage outcome and marketing share SmsFilingDescription, while conversation uses
        /// SmsNewMessageFilingDescription.
        /// </summary>
        public static string GetSmsTriageOutcomeMessageContent(this ISettingsProvider settings) => settings.SmsFilingDescription;
        public static string GetSmsConversationMessageContent(this ISettingsProvider settings) => settings.SmsNewMessageFilingDescription;
        public static string GetSmsMarketingMessageContent(this ISettingsProvider settings) => settings.SmsFilingDescription;

        /// <summary>
        /// Returns the bare read code string of the chosen Coding entry.
        /// </summary>
        public static string GetEmailTriageOutcomeFilingXml(this ISettingsProvider settings, Coding coding) => coding.EmailReadCodeOutgoing.ReadCode;
        public static string GetEmailReplyFilingXml(this ISettingsProvider settings, Coding coding) => coding.EmailReadCodeOutgoing.ReadCode;
        public static string GetSmsTriageOutcomeFilingXml(this ISettingsProvider settings, Coding coding) => coding.SmsReadCodeOutgoing.ReadCode;
        public static string GetSmsConversationFilingXml(this ISettingsProvider settings, Coding coding) => coding.SmsReadCodeIncoming.ReadCode;
        public static string GetSmsMarketingFilingXml(this ISettingsProvider settings, Coding coding) => coding.SmsReadCodeOutgoing.ReadCode;

        /// <summary>
        /// Each term comes from the same Coding entry as the code chosen above for that kind, so
        /// code and term of a filing always match.
        /// </summary>
        public static string GetEmailTriageOutcomeFilingShortDescription(this ISettingsProvider settings, Coding coding) => coding.EmailReadCodeOutgoing.Term;
        public static string GetEmailReplyFilingShortDescription(this ISettingsProvider settings, Coding coding) => coding.EmailReadCodeOutgoing.Term;
        public static string GetSmsTriageOutcomeFilingShortDescription(this ISettingsProvider settings, Coding coding) => coding.SmsReadCodeOutgoing.Term;
        public static string GetSmsConversationFilingShortDescription(this ISettingsProvider settings, Coding coding) => coding.SmsReadCodeIncoming.Term;
        public static string GetSmsMarketingFilingShortDescription(this ISettingsProvider settings, Coding coding) => coding.SmsReadCodeOutgoing.Term;
    }
}
