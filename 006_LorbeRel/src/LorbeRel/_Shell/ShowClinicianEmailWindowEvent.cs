/*
 * Pub-sub event that carries the data for opening a clinician email window: patient system id,
 * message text, original message id, date and recipient, all set by the constructor.
 */
using TordeNia.Widget.Common.Composition;

namespace TordeNia.Widget.InTray
{
    public class ShowClinicianEmailWindowEvent : PubSubEvent
    {
        public ShowClinicianEmailWindowEvent(object sender, string patientClinicalSystemId, string messageText, string originalMessageId, string originalMessageDate, string originalRecipient) : base(sender)
        {
            PatientClinicalSystemId = patientClinicalSystemId;
            MessageText = messageText;
            OriginalMessageId = originalMessageId;
            OriginalMessageDate = originalMessageDate;
            OriginalRecipient = originalRecipient;
        }
        public string OriginalMessageId { get; set; }
        public string MessageText { get; set; }
        public string OriginalMessageDate { get; set; }
        public string PatientClinicalSystemId { get; set; }
        public string OriginalRecipient { get; set; }
        /// <summary>
        /// These members hold no state of their own, and each returns one stored property. For
        /// example, EmailId reads PatientClinicalSystemId and ConversationId reads
        /// OriginalRecipient, so changing a stored value also changes its alias.
        /// </summary>
        public string EmailId => PatientClinicalSystemId;
        public string RecipientName => MessageText;
        public string EmailAddress => OriginalMessageId;
        public string BriefResponse => OriginalMessageDate;
        public string ConversationId => OriginalRecipient;
    }
}
