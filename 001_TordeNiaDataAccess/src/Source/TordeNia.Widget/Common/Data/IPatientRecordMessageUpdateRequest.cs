/*
 * Request to write conversation messages into a patient's record, naming the patient by two ids,
 * with a flag for including attachments and accessors for the original clinical message and the
 * latest patient reply.
 */
using System.Collections.Generic;

namespace TordeNia.Widget.Common.Data
{
    public interface IPatientRecordMessageUpdateRequest
    {
        bool IncludeAttachments { get; }
        string PatientMyGpId { get; }
        string PatientClinicalSystemId { get; }
        IEnumerable<IConversationMessageSource> Messages { get; }
        IConversationMessageSource GetOriginalClinicalMessage();
        IConversationMessageSource GetLatestPatientReply();
    }
}
