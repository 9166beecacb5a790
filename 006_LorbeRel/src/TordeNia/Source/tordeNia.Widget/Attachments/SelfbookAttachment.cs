using System;
using System.Collections.Generic;
using System.Linq;
using TordeNia.DataAccess.Selfbook;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Encapsulates information required
    /// to create an appointment.
    /// </summary>
    public class SelfbookAttachment : IAttachment
    {
        /// <summary>
        /// Creates a new SelfbookAttachment object
        /// </summary>
        public SelfbookAttachment()
        {
            // Each instance gets a fresh Guid, so two links for the same slot type can be removed
            // separately.
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// The Id for this Attachment.
        /// This is present so the user can add two different attachments
        /// but delete them independently
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// The slot type associated with this Attachment.
        /// </summary>
        public SlotType SelfbookSlotType { get; set; }

        /// <summary>
        /// Inheritated from IAttachment.
        /// </summary>
        public string Name => SelfbookSlotType?.FriendlyName;

        /// <summary>
        /// The list of requested Clinicians
        /// </summary>
        public List<int> RequestedClinicians { get; set; }

        /// <summary>
        /// Name is null until SelfbookSlotType is set, which yields "Self-book link: " with nothing
        /// after it.
        /// </summary>
        public override string ToString() => "Self-book link: " + Name;
    }
}
