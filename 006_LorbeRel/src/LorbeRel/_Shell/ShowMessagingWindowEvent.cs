/*
 * Pub-sub event that carries what is needed to open the messaging window: patient system id,
 * message text, original message id and date, whether a reply was requested, a template id and a
 * conversation selfbook. The constructor sets every stored property.
 */
using TordeNia.DataAccess.InTray;
using TordeNia.Widget.Common.Composition;

namespace TordeNia.Widget.InTray
{
    public class ShowMessagingWindowEvent : PubSubEvent
    {
        public ShowMessagingWindowEvent(object sender, string patientClinicalSystemId, string messageText, string originalMessageId, string originalMessageDate, bool replyRequested, int pqTemplateId, ConversationSelfbook selfbook) : base(sender)
        {
            PatientClinicalSystemId = patientClinicalSystemId;
            MessageText = messageText;
            OriginalMessageId = originalMessageId;
            OriginalMessageDate = originalMessageDate;
            ReplyRequested = replyRequested;
            PQTemplateId = pqTemplateId;
            Selfbook = selfbook;
        }

        public string OriginalMessageId { get; set; }
        public string MessageText { get; set; }
        public string OriginalMessageDate { get; set; }
        public bool ReplyRequested { get; set; }
        public int PQTemplateId { get; set; }
        public string PatientClinicalSystemId { get; set; }
        public ConversationSelfbook Selfbook { get; set; }
        /// <summary>
        /// These members hold no state of their own, and each returns one stored property under
        /// another name. For example, Subject reads OriginalMessageId and MessageType reads
        /// OriginalMessageDate.
        /// </summary>
        public string ConversationId => PatientClinicalSystemId;
        public string PatientName => MessageText;
        public string Subject => OriginalMessageId;
        public string MessageType => OriginalMessageDate;
        /// <summary>
        /// Widens the bool to a nullable type. Because it wraps a plain value, it is never null.
        /// ReplyCount likewise wraps PQTemplateId.
        /// </summary>
        public bool? IsReply => ReplyRequested;
        public int? ReplyCount => PQTemplateId;
        public ConversationSelfbook ConversationSelfbook => Selfbook;
    }
}
