/*
 * Carries the patient ids, the message sources and an include-attachments flag. It also picks out
 * the earliest clinician message and the latest patient message, each computed on first call and
 * then cached.
 */
using System.Collections.Generic;
using System.Linq;
using TordeNia.Widget.DataAccess.InTray;

namespace TordeNia.Widget.Common.Data
{
    public class PatientRecordMessageUpdateRequest : IPatientRecordMessageUpdateRequest
    {
        public PatientRecordMessageUpdateRequest(
            string patientMyGpId,
            string patientClinicalSystemId,
            IEnumerable<IConversationMessageSource> messages,
            bool includeAttachments)
        {            
            PatientMyGpId = patientMyGpId;
            Messages = messages;
            IncludeAttachments = includeAttachments;
            PatientClinicalSystemId = patientClinicalSystemId;
        }

        private IConversationMessageSource _originalClinicalMessage;
        private IConversationMessageSource _latestPatientReply;

        public bool IncludeAttachments { get; }

        public string PatientMyGpId { get; }
        public string PatientClinicalSystemId { get; }

        public IEnumerable<IConversationMessageSource> Messages { get; }

        /// <summary>
        /// Sorts a snapshot by CreatedAt and takes the first message that IsClinician accepts;
        /// First throws InvalidOperationException if there is none. With a patient at 9:00 and
        /// clinicians at 9:05 and 10:00, the 9:05 message is returned.
        /// </summary>
        public IConversationMessageSource GetOriginalClinicalMessage()
        {
            return _originalClinicalMessage ?? (_originalClinicalMessage = Messages.ToArray()
                .OrderBy(m => m.CreatedAt)
                .Where(m => MessageAuthorTypeFactory.IsClinician(m.AuthorType))
                .First());
        }

        /// <summary>
        /// Takes the last patient message by CreatedAt and throws if none exists. OrderBy is
        /// stable, so among equal times the one later in Messages wins.
        /// </summary>
        public IConversationMessageSource GetLatestPatientReply()
        {
            return _latestPatientReply ?? (_latestPatientReply = Messages.ToArray()
                .OrderBy(m => m.CreatedAt)
                .Where(m => MessageAuthorTypeFactory.IsPatient(m.AuthorType))
                .Last());
        }
    }
}
