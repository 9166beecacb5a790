/*
 * Writes a sent message and its attachments to the patient's clinical record, either by awaiting
 * each step here or by queuing the write for a background writer. The awaited path marks the
 * message as being added, calls the clinical system, and on a false result or an exception falls
 * back to one of two things depending on whether the conversation is to be added to the record:
 * marking the message not filed, or a repository save. The background path only builds the request
 * and enqueues it, so its caller finishes before the write happens.
 */
using TordeNia.ClinicalSystems;
using TordeNia.Common.Enums;
using TordeNia.DataAccess.Messaging;
using TordeNia.Widget.ClinicalSystems;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TordeNia.Widget.MessagingWindow
{
    public partial class SendMessageViewModel : SendMessageViewModelBase, ISendMessageViewModel
    {
        /// <summary>
        /// Each step is awaited in order, so the returned task completes only after the
        /// clinical-system attempt and any fallback state changes. An exception thrown inside the
        /// try block is handled like a false result.
        /// </summary>
        private async Task SendAndSaveToClinicalSystem(SendMessageParameters sendMessageParameters, string messageId, IEnumerable<AttachmentUploadRecord> attachments)
        {
            // Set on both failure routes, a false result or a thrown exception, and read at the
            // end.
            var recordSendAttempt = false;
            // The three false flags differ from the background path, which passes true for the
            // first of them.
            var clinicalSystemUpdateRequest = new ClinicalSystemUpdateRequest(
               sendMessageParameters.PatientClinicalSystemId,
               sendMessageParameters.Recipient.PatientContactChannel,
               sendMessageParameters.MessageTextForPatientRecord,
               messageId,
               attachments,
               false,
               false,
               false,
               sendMessageParameters.AdditionalCode);

            // Runs before the try, so a failure here bypasses the fallback handling below.
            if (!sendMessageParameters.AddConversationToRecord &&
                attachments != null)
            {
                await _messagingRepository.MarkAsReadyToSendAsync(messageId);
            }

            try
            {
                var conversationMessage = await _inTrayRepository.MarkMessageAsAddingToPatientRecordAsync(messageId);
                // A false result means the write did not succeed even though no exception was
                // thrown.
                var sendToClinicalSystemResult = await ClinicalSystem.TryAddToClinicalRecordAsync(clinicalSystemUpdateRequest);
                if (!sendToClinicalSystemResult)
                {
                    recordSendAttempt = true;
                    conversationMessage = await _inTrayRepository.MarkMessageAsNotFiledToPatientRecordAsync(messageId);
                    if (!sendMessageParameters.AddConversationToRecord)
                    {
                        var updateLocalMessageStateResult =
                            await _inTrayRepository.MarkMessageAsNotFiledToPatientRecordAsync(messageId);
                    }
                    else
                    {
                        // When the whole conversation is meant for the record, the message goes to
                        // the repository save instead of being marked not filed.
                        var result2 = await _messagingRepository.SaveToClinicalSystemAsync(messageId);
                    }
                }
                else if (!sendMessageParameters.AddConversationToRecord)
                {
                    // Reached only on success when the conversation is not being added to the
                    // record.
                    await _messagingRepository.MarkMessageAsReadCodedAsync(messageId);
                }
            }
            catch (Exception)
            {
                // Exceptions from either the marking call or the clinical-system call land here
                // alike.
                recordSendAttempt = true;
                var conversationMessage = await _inTrayRepository.GetConversationDetailByOutgoingIdAsync(messageId);
                if (!sendMessageParameters.AddConversationToRecord)
                {
                    var updateLocalMessageStateResult =
                        await _inTrayRepository.MarkMessageAsNotFiledToPatientRecordAsync(messageId);
                }
                else
                {
                    var result2 = await _messagingRepository.SaveToClinicalSystemAsync(messageId);
                }
            }

            // Re-reads the conversation detail after either failure route, but only when the
            // conversation is meant for the record.
            if (recordSendAttempt && sendMessageParameters.AddConversationToRecord)
            {
                var conversationMessage = await _inTrayRepository.GetConversationDetailByOutgoingIdAsync(messageId);
            }
        }

        private Task UpdateClinicalSystemInBackground(SendMessageParameters sendMessageParameters, string messageId, IEnumerable<AttachmentUploadRecord> attachments)
        {
            var clinicalSystemUpdateRequest = new ClinicalSystemUpdateRequest(
               sendMessageParameters.PatientClinicalSystemId,
               sendMessageParameters.Recipient.PatientContactChannel,
               sendMessageParameters.MessageTextForPatientRecord,
               messageId,
               attachments,
               true,
               false,
               false,
               sendMessageParameters.AdditionalCode);

            // The null-conditional access passes a null practice id when no current user is set.
            _clinicalSystemBackgroundWriter.Enqueue(messageId, attachments,
                sendMessageParameters.HasSelfbookLink,
                sendMessageParameters.Recipient.PatientContactChannel,
                clinicalSystemUpdateRequest,
                BuddyState.CurrentUser?.PracticeId);
            // Returns at once, so no failure from the later background write reaches this caller.
            return Task.CompletedTask;
        }
    }
}
