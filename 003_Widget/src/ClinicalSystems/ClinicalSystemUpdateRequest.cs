using TordeNia.Common;
using TordeNia.Common.Enums;
using TordeNia.DataAccess.ReferenceData;

namespace TordeNia.Widget.ClinicalSystems
{
    public readonly struct ClinicalSystemUpdateRequest
    {

        public string PatientClinicalSystemId { get; }
        public PatientContactChannel PatientContactChannel { get; }
        public string ConsultationText { get; }
        public string MessageId { get; }

        public AttachmentUploadRecord[] Attachments { get; }

        public bool HasAttachments => Attachments != null && Attachments.Length > 0;

        public bool IsOutgoing { get; }

        public bool IsPatientReply { get; }

        public bool IsToClinician { get;}
        public CodedTerm AdditionalCode { get; }
    }
}
