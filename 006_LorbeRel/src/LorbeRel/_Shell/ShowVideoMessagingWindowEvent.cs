/*
 * Pub-sub event that carries the patient system id, message text, original message id and date for
 * opening the video messaging window. The constructor sets all four.
 */
using TordeNia.Widget.Common.Composition;

namespace TordeNia.Widget.InTray
{
    public class ShowVideoMessagingWindowEvent : PubSubEvent
    {
        public ShowVideoMessagingWindowEvent(object sender, string patientClinicalSystemId, string messageText, string originalMessageId, string originalMessageDate) : base(sender)
        {
            PatientClinicalSystemId = patientClinicalSystemId;
            MessageText = messageText;
            OriginalMessageId = originalMessageId;
            OriginalMessageDate = originalMessageDate;
        }

        public string OriginalMessageId { get; set; }
        public string MessageText { get; set; }
        public string OriginalMessageDate { get; set; }
        public string PatientClinicalSystemId { get; set; }
        /// <summary>
        /// These members hold no state of their own, and each returns one stored property. For
        /// example, Reply reads OriginalMessageId and MsgType reads OriginalMessageDate.
        /// </summary>
        public string ConversationMO => PatientClinicalSystemId;
        public string ConversationOld => MessageText;
        public string Reply => OriginalMessageId;
        public string MsgType => OriginalMessageDate;
    }
}
