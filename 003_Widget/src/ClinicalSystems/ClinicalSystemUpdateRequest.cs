/*
 * Carries one consultation update for a patient's record in a clinical system: the message text
 * and id, the contact channel, attachments, direction flags and an extra coded term. It is an
 * immutable value whose properties are set once by the constructor and then only read.
 */
using System.Collections.Generic;
using System.Linq;
using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.DataAccess.ReferenceData;

namespace TordeNia.Widget.ClinicalSystems
{
    public readonly struct ClinicalSystemUpdateRequest
    {
        public ClinicalSystemUpdateRequest(string patientClinicalSystemId, PatientContactChannel patientContactChannel, string consultationText,
            string messageId, IEnumerable<AttachmentUploadRecord> attachments, bool isOutgoing, bool isPatientReply, bool isToClinician,
            CodedTerm additionalCode)
        {
            PatientClinicalSystemId = patientClinicalSystemId;
            PatientContactChannel = patientContactChannel;
            ConsultationText = consultationText;
            MessageId = messageId;
            // ToArray takes a snapshot of the sequence, so later changes to the caller's
            // collection are not seen here, and a null sequence stays null.
            Attachments = attachments?.ToArray();
            IsOutgoing = isOutgoing;
            IsPatientReply = isPatientReply;
            IsToClinician = isToClinician;
            AdditionalCode = additionalCode;
        }

        public string PatientClinicalSystemId { get; }
        public PatientContactChannel PatientContactChannel { get; }
        public string ConsultationText { get; }
        public string MessageId { get; }

        public AttachmentUploadRecord[] Attachments { get; }

        /// <summary>
        /// False for both a null and an empty array, so callers need no separate null check.
        /// </summary>
        public bool HasAttachments => Attachments != null && Attachments.Length > 0;

        public bool IsOutgoing { get; }

        public bool IsPatientReply { get; }

        public bool IsToClinician { get;}

        public bool IsTriageOutcome { get; }

        public bool IsCompleted { get; }

        public CodedTerm AdditionalCode { get; }
    }
}
