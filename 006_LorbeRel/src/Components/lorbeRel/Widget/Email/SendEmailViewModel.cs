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

        private async Task SaveToRecord(SendMessageParameters sendMessageParameters,
                                        PatientContactChannel patientContactChannel,
                                        string messageId,
                                        IEnumerable<AttachmentUploadRecord> attachments,
                                        bool containsSelfbookLink)
        {
            if (!string.IsNullOrEmpty(sendMessageParameters.MessageId))
            {
                bool saveToInTray = true;

                var csRequest = new ClinicalSystemUpdateRequest(sendMessageParameters.MessageId,
                                                                patientContactChannel,
                                                                sendMessageParameters.Conversation.GetConversationIdOrCpid(),
                                                                messageId,
                                                                attachments,
                                                                true,
                                                                true,
                                                                true,
                                                                null);

                if (!containsSelfbookLink && attachments != null)
                {
                    await _messagingRepository.SaveToTaskQueue(messageId);
                }

                try
                {
                    await _inTrayRepository.GetMessage(messageId);

                    if (await ClinicalSystem.TryAddToClinicalRecordAsync(csRequest))
                    {
                        if (!containsSelfbookLink)
                        {
                            await _messagingRepository.RemoveFromTaskQueue(messageId);
                        }
                    }
                    else
                    {
                        saveToInTray = false;

                        await _inTrayRepository.MarkMessageAsFailed(messageId);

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
                    saveToInTray = false;

                    await _inTrayRepository.MarkMessageAsFailed(messageId);

                    if (!containsSelfbookLink)
                    {
                        await _messagingRepository.SaveToClinicalSystemAsync(messageId);
                    }
                    else
                    {
                        await _messagingRepository.SaveSelfbookToClinicalSystemAsync(messageId);
                    }
                }

                if (saveToInTray && containsSelfbookLink)
                {
                    await _inTrayRepository.MarkMessageAsSent(messageId);
                }
            }
        }

        private async Task UpdateClinicalSystem(SendMessageParameters sendMessageParameters,
                                                PatientContactChannel patientContactChannel,
                                                string messageId,
                                                IEnumerable<AttachmentUploadRecord> attachments,
                                                bool containsSelfbookLink)
        {
            if (!string.IsNullOrEmpty(sendMessageParameters.MessageId))
            {
                var clinicalSystemUpdateRequest = new ClinicalSystemUpdateRequest(sendMessageParameters.MessageId,
                                                                                  patientContactChannel,
                                                                                  sendMessageParameters.Conversation.GetConversationIdOrCpid(),
                                                                                  messageId,
                                                                                  attachments,
                                                                                  false,
                                                                                  false,
                                                                                  false,
                                                                                  null);

                _clinicalSystemBackgroundWriter.Persist(messageId,
                                                        attachments,
                                                        containsSelfbookLink,
                                                        patientContactChannel,
                                                        clinicalSystemUpdateRequest,
                                                        Options.Options.IsClinicalSystemDownloadedDataOnLive);
            }
        }

        #endregion
    }
}
