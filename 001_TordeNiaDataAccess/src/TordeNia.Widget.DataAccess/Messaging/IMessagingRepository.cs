/*
 * Declares outgoing messaging: patient messages, self-book invitations and clinician-to-clinician
 * messages. It also covers later marks made by message id, saving to the clinical system, and AI
 * rewording of text. Each send method returns a Task of string. The mark and save methods take a
 * message id string.
 */
using TordeNia.DataAccess.Http;
using TordeNia.DataAccess.Messaging;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.DataAccess.Selfbook;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace TordeNia.Widget.DataAccess.Messaging
{
    public interface IMessagingRepository
    {
        /// <summary>
        /// Attachments are given as System.IO FileInfo objects. scheduledTime defaults to null, and
        /// every other argument must be supplied.
        /// </summary>
        Task<string> SendMessageAsync(
            string patientId,
            string messageText,
            CodedTerm additionalCode,
            bool isReplyRequested,
            IEnumerable<FileInfo> attachmentInfo,
            string pqTemplateId,
            string templateId,
            string customPhoneNumber,
            string customEmailAddress,
            string optionalNote,
            bool saveToPatientRecord,
            string preferredChannel,
            DateTime? scheduledTime = null
            );

        /// <summary>
        /// Self-book sends take no attachments. They take a slot type, an appointment type and a
        /// list of int clinician identifiers, with the same optional scheduledTime.
        /// </summary>
        Task<string> SendSelfbookMessageAsync(string patientId, string messageText, string customPhoneNumber, bool saveToPatientRecord,
            SlotType slotType,
            SelfbookAppointmentType appointmentType, string preferredChannel, List<int> requestedClinicians, DateTime? scheduledTime = null);

        /// <summary>
        /// Clinician-to-clinician sends have no scheduledTime and take a subject, phonebook id and
        /// recipient in place of patient contact details.
        /// </summary>
        Task<string> SendClinicianToClinicianMessageAsync(
            string patientId,
            string subject,
            string messageText,
            IEnumerable<FileInfo> attachmentInfo,
            bool saveToPatientRecord,
            string phonebookId,
            string recipient,
            bool includePatientCareSummary);

        Task MarkAsReadyToSendAsync(string messageId);
        Task MarkClinicianMessageAsReadyToSendAsync(string messageId);

        Task MarkMessageAsReadCodedAsync(string messageId);

        Task MarkAttachmentsAsKeptInCloudAsync(string messageId);

        /// <summary>
        /// Only these two save calls wrap their response in HttpResult. The other members return
        /// plain result types or bare Tasks.
        /// </summary>
        Task<HttpResult<SaveToPatientRecordResponse>> SaveToClinicalSystemAsync(string messageId);
        Task<HttpResult<SaveToPatientRecordResponse>> SaveSelfbookToClinicalSystemAsync(string messageId);

        Task<ImproveMessageWithAIResponse> ImproveMessageWithAI(ImproveMessageWithAIRequest request);
    }
}
