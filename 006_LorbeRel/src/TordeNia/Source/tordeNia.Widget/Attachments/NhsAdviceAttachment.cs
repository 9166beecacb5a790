using System;
using TordeNia.DataAccess.NHS;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Encapsulates information required
    /// to create an NHS Advice.
    /// </summary>
    public class NHSAdviceAttachment : IAttachment
    {
        /// <summary>
        /// Creates a new NHSAdviceAttachment object
        /// </summary>
        public NHSAdviceAttachment()
        {
            // Each instance gets a fresh Guid, so two attachments for the same condition stay
            // distinct and can be removed one at a time.
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// The Id for this Attachment.
        /// This is present so the user can add two different attachments
        /// but delete them independently
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// The Condition attached to this
        /// NHS Advice
        /// </summary>
        public Condition ConditionInfo { get; set; }

        /// <summary>
        /// The Name of the condition
        /// associated with this Attachment.
        /// </summary>
        public string ConditionName => ConditionInfo?.Name;

        /// <summary>
        /// When no condition is set, ConditionName is null and concatenation yields just "NHS
        /// advice: ".
        /// </summary>
        public override string ToString() => "NHS advice: " + ConditionName;

    }
}
