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
        private async Task SendAndSaveToClinicalSystem(SendMessageParameters sendMessageParameters, string messageId, IEnumerable<AttachmentUploadRecord> attachments)
        {
            var recordSendAttempt = false;
            var clinicalSystemUpdateRequest = new ClinicalSystemUpdateRequest(
               sendMessageParameters.SelectedRecipient.Id,
               sendMessageParameters.SelectedChannel.GetValueOrDefault(),
               sendMessageParameters.MessageText,
               messageId,
               attachments,
               false,
               false,
               false,
               sendMessageParameters.UrgencyCode);

            if (!sendMessageParameters.AddConversationToRecord &&
                attachments != null)
            {
                await _messagingRepository.WaitForMessageProcessingComplete(messageId);
            }

            try
            {
                var conversationMessage = await _inTrayRepository.GetMessage(messageId);
                var sendToClinicalSystemResult = await _sendMessageService.SendToClinicalSystem(clinicalSystemUpdateRequest);
                if (!sendToClinicalSystemResult)
                {
                    recordSendAttempt = true;
                    conversationMessage = await _inTrayRepository.GetMessage(messageId);
                    if (!sendMessageParameters.AddConversationToRecord)
                    {
                        var updateLocalMessageStateResult =
                            await _messagingRepository.UpdateLocalMessageStateAsCompletedSendFailed(messageId);
                    }
                    else
                    {
                        var result2 = await _messagingRepository.SetSendToClinicalSystemStateAsSent(messageId);
                    }
                }
                else if (!sendMessageParameters.AddConversationToRecord)
                {
                    await _messagingRepository.SetRecordConversationSaveStateAsComplete(messageId);
                }
            }
            catch (Exception)
            {
                recordSendAttempt = true;
                var conversationMessage = await _inTrayRepository.GetMessage(messageId);
                if (!sendMessageParameters.AddConversationToRecord)
                {
                    var updateLocalMessageStateResult =
                        await _messagingRepository.UpdateLocalMessageStateAsCompletedSendFailed(messageId);
                }
                else
                {
                    var result2 = await _messagingRepository.SetSendToClinicalSystemStateAsSent(messageId);
                }
            }

            if (recordSendAttempt && sendMessageParameters.AddConversationToRecord)
            {
                var conversationMessage = await _inTrayRepository.GetMessage(messageId);
            }
        }

        private async Task UpdateClinicalSystemInBackground(SendMessageParameters sendMessageParameters, string messageId, IEnumerable<AttachmentUploadRecord> attachments)
        {
            var clinicalSystemUpdateRequest = new ClinicalSystemUpdateRequest(
               sendMessageParameters.SelectedRecipient.Id,
               sendMessageParameters.SelectedChannel.GetValueOrDefault(),
               sendMessageParameters.MessageText,
               messageId,
               attachments,
               false,
               false,
               false,
               sendMessageParameters.UrgencyCode);

            _clinicalSystemBackgroundWriter.SaveConversationToRecordInBackground(messageId, attachments,
                sendMessageParameters.AddConversationToRecord,
                sendMessageParameters.SelectedChannel.GetValueOrDefault(),
                clinicalSystemUpdateRequest,
                ClinicalSystemContext.Patient.Id);
        }
    }
}
