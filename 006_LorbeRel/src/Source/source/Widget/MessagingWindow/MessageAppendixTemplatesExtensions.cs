using TordeNia.DataAccess.talnoVikApi;

namespace TordeNia.Widget.MessagingWindow
{
    public static class MessageAppendixTemplatesExtensions
    {
        /// <summary>
        /// The appendix the practice adds to a message: one when the patient may reply, one when files are attached,
        /// one for both, none otherwise.
        /// </summary>
        public static string For(this MessageAppendixTemplates appendices, bool isPatientAllowedToReply, bool hasFileAttachments)
        {
            return isPatientAllowedToReply
                ? (hasFileAttachments ? appendices.ReplyAndAttachment : appendices.Reply)
                : (hasFileAttachments ? appendices.Attachment : null);
        }
    }
}
