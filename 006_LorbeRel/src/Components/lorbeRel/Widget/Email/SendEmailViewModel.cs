/*
 * Files a sent email's message into a patient's clinical record in one of two ways. SaveToRecord
 * awaits the clinical-system write itself and records the message's filing status in the in-tray
 * repository. When that write fails or throws, it marks the message not filed and hands it to the
 * messaging repository instead. UpdateClinicalSystem builds a similar request, hands it to a
 * background writer and returns at once. Both do nothing when the parameters carry no patient
 * clinical system id, and messages with a selfbook link take their own branches for status marking
 * and fallback saving.
 */
using TordeNia.Common.Enums;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.MessagingWindow;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TordeNia.Widget.Email
{
    public partial class SendEmailViewModel : SendMessageViewModelBase, ISendEmailViewModel
    {
        #region Send Message

        /// <summary>
        /// Awaits every repository and clinical-system call in order, so the returned task
        /// completes only once the message's filing status is settled.
        /// </summary>
        private async Task SaveToRecord(SendMessageParameters sendMessageParameters,
                                        PatientContactChannel patientContactChannel,
                                        string messageId,
                                        IEnumerable<AttachmentUploadRecord> attachments,
                                        bool containsSelfbookLink)
        {
            if (!string.IsNullOrEmpty(sendMessageParameters.PatientClinicalSystemId))
            {
                // Stays true only if the clinical write returns true without throwing; the check
                // after the try reads it to mark selfbook messages as added.
                bool saveToInTray = true;

                var csRequest = new ClinicalSystemUpdateRequest(sendMessageParameters.PatientClinicalSystemId,
                                                                patientContactChannel,
                                                                sendMessageParameters.MessageTextForPatientRecord,
                                                                messageId,
                                                                attachments,
                                                                true,
                                                                true,
                                                                true,
                                                                null);

                // The "adding" status is set before the write is attempted, and only for
                // non-selfbook messages whose attachments collection is not null.
                if (!containsSelfbookLink && attachments != null)
                {
                    await _inTrayRepository.MarkMessageAsAddingToPatientRecordAsync(messageId);
                }

                // Any exception inside this block leads to the same fallback as a false result,
                // including one thrown while marking the message as added after a successful
                // write.
                try
                {
                    await _inTrayRepository.GetConversationDetailByOutgoingIdAsync(messageId);

                    if (await ClinicalSystem.TryAddToClinicalRecordAsync(csRequest))
                    {
                        if (!containsSelfbookLink)
                        {
                            await _inTrayRepository.MarkMessageAsAddedToPatientRecordAsync(messageId);
                        }
                    }
                    else
                    {
                        saveToInTray = false;

                        await _inTrayRepository.MarkMessageAsNotFiledToPatientRecordAsync(messageId);

                        if (!containsSelfbookLink)
                        {
                            await _messagingRepository.SaveToClinicalSystemAsync(messageId);
                        }
                        else
                        {
                            await _messagingRepository.SaveSelfbookToClinicalSystemAsync(messageId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Mirrors the false-result branch: the message is marked not filed, then
                    // passed to either the selfbook save or the plain save on the messaging
                    // repository.
                    saveToInTray = false;

                    await _inTrayRepository.MarkMessageAsNotFiledToPatientRecordAsync(messageId);

                    if (!containsSelfbookLink)
                    {
                        await _messagingRepository.SaveToClinicalSystemAsync(messageId);
                    }
                    else
                    {
                        await _messagingRepository.SaveSelfbookToClinicalSystemAsync(messageId);
                    }
                }

                // For example, a selfbook message whose write returns true keeps the flag true and
                // is marked added here. A non-selfbook message was already marked inside the try,
                // and any failure cleared the flag.
                if (saveToInTray && containsSelfbookLink)
                {
                    await _inTrayRepository.MarkMessageAsAddedToPatientRecordAsync(messageId);
                }
            }
        }

        private Task UpdateClinicalSystem(SendMessageParameters sendMessageParameters,
                                                PatientContactChannel patientContactChannel,
                                                string messageId,
                                                IEnumerable<AttachmentUploadRecord> attachments,
                                                bool containsSelfbookLink)
        {
            if (!string.IsNullOrEmpty(sendMessageParameters.PatientClinicalSystemId))
            {
                // Carries the same fields as the request in SaveToRecord, but with the three
                // boolean arguments false rather than true.
                var clinicalSystemUpdateRequest = new ClinicalSystemUpdateRequest(sendMessageParameters.PatientClinicalSystemId,
                                                                                  patientContactChannel,
                                                                                  sendMessageParameters.MessageTextForPatientRecord,
                                                                                  messageId,
                                                                                  attachments,
                                                                                  false,
                                                                                  false,
                                                                                  false,
                                                                                  null);

                // The writer receives the message id, attachments, selfbook flag and channel along
                // with the request; the practice id is null when there is no current user.
                _clinicalSystemBackgroundWriter.Enqueue(messageId,
                                                        attachments,
                                                        containsSelfbookLink,
                                                        patientContactChannel,
                                                        clinicalSystemUpdateRequest,
                                                        BuddyState.CurrentUser?.PracticeId);
            }

            // Nothing is awaited here, so a completed task is returned whether or not anything was
            // enqueued.
            return Task.CompletedTask;
        }

        #endregion
    }
}
