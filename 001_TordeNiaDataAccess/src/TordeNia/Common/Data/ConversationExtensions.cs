/*
 * Extension helpers that read a conversation's messages to tell whether any message was filed to
 * the patient record, to pick the latest patient-authored message as the one to file, and to
 * return the latest filed message.
 */
using System;
using System.Linq;

namespace TordeNia.Widget.Common.Data
{
  public static class ConversationExtensions
  {
    public static bool IsAddedToPatientRecord(this Conversation conversation)
    {
      return conversation.Messages.Any(m => m.IsAddedToPatientRecord);
    }
		public static ConversationMessage? GetFileableMessage(this Conversation conversation)
		{
			// With no patient-authored message, LastOrDefault gives the default value, so callers
			// must check for it.
			return conversation.Messages.Where(m => m.AuthorType == MessageAuthorType.Patient).OrderBy(m => m.CreatedAt).Cast<ConversationMessage?>().LastOrDefault();
		}
    public static ConversationMessage GetFiledMessage(this Conversation conversation)
    {
      // This guard turns "nothing filed" into an ArgumentException; without it, Last would throw
      // InvalidOperationException instead.
      if (!conversation.IsAddedToPatientRecord())
      {
        throw new ArgumentException("conversation");
      }
      return conversation.Messages.OrderBy(m => m.CreatedAt).Last(m => m.IsAddedToPatientRecord);
    }
  }
}
