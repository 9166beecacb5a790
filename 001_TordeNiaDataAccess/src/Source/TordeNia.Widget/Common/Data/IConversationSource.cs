/*
 * Describes a whole conversation: its patient, messages, status-change history, video call,
 * questionnaire details, read flag, resend and reset permissions with their messages, and
 * self-booking data. Patient and VideoCall are the only members with setters.
 */
using TordeNia.DataAccess.InTray;
using TordeNia.Widget.DataAccess.InTray;

namespace TordeNia.Widget.Common.Data
{
    public interface IConversationSource
    {
        ConversationPatient Patient { get; set; }
        ConversationMessageSource[] Messages { get; }
        ConversationStatusChangeLogSource[] StatusChangeLog { get; }
        VideoCall VideoCall { get; set; }
        PqDetails PqDetails { get;  }
        bool IsRead { get; }
        bool ResendAllowed { get; }
        string ResendMessage { get; }
        bool ResetAllowed { get; }
        string ResetMessage { get; }
        ConversationSelfbook Selfbook { get; }
    }
}
