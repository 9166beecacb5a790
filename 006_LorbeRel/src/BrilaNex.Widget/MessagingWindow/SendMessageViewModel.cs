/*
 * Sends a composed message through the send provider, then sends its follow-up tasks either by the
 * SkyConnect route or by the data store route with the attachment. Success notifies listeners,
 * clears the failed flag when the message is a resend, and hides the retry button. Known send
 * failures each set a UI flag or view through the dispatch provider and then delete or expire the
 * previous entry. Any other exception shows an error dialog and offers a retry. Resend prepares
 * the window and subscribes to the attachment upload outcome.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using TordeNia.Common;
using TordeNia.Common.Helpers;
using TordeNia.Common.Threading;
using TordeNia.DataAccess.PatientRecords;
using TordeNia.Widget.Common;
using TordeNia.Widget.DataAccess.Messaging;
using TordeNia.Widget.DataAccess.Messaging.Providers;
using TordeNia.Widget.MessageDialogs;

namespace TordeNia.Widget.MessagingWindow
{
	public partial class SendMessageViewModel : SendMessageViewModelBase, ISendMessageViewModel
	{
	    private async Task Send(ISendMessageParams sendMessageParameters)
	    {
	        SetRetryButtonVisibility(false);

	        // The cast means callers must pass a SendMessageParameters instance; any other
	        // ISendMessageParams implementation throws InvalidCastException here.
	        await SendMessage((SendMessageParameters)sendMessageParameters);
	    }

	    private async Task SendMessage(SendMessageParameters sendMessageParameters)
        {
            try
            {
                // The returned id links the follow-up task sends below to the message just sent.
                var messageId = await _sendProvider.Send(sendMessageParameters);

                if (!sendMessageParameters.SendViaDataStore)
                {
                    await _sendProvider.SendTasksForSkyConnect(messageId, sendMessageParameters);
                }
                else
                {
                    // The 'as' cast passes null when the attachment view model does not implement
                    // IAttachmentContainer.
                    await _sendProvider.SendTasksWithAttachmentForDataStore(messageId, sendMessageParameters,
                        AttachmentContainer.GenericViewModel as IAttachmentContainer);
                }

                // Runs after both the message and its tasks have been sent without throwing.
                _dispatchProvider.Dispatch(() =>
                {
                    OnMessageSent();
                });

                // Only a resend clears the original message's failed entry in the in-tray, and
                // only after the send succeeded.
                if (_isResend)
                    await _inTrayRepository.ToggleFailedMessage(_originalMessageId);

                SetRetryButtonVisibility(false);
            }
            catch (SendMessageException e)
            {
                // Every code hides retry and clears the busy state; they differ only in what the
                // UI shows. Any unlisted code, not just one specific failure, falls to the default
                // and sets PatientNotOnSkyLink.
                switch (e.ExceptionCode)
                {
                    case SendMessageExceptionCode.PatientSummaryIncomplete:
                        SetRetryButtonVisibility(false);
                        SetIsBusySending(false);
                        _dispatchProvider.Dispatch(() =>
                        {
                            AttachmentContainer = new PatientSummaryIncompleteViewModel();
                        });
                        break;
                    case SendMessageExceptionCode.ContainsRestrictedDomains:
                        SetRetryButtonVisibility(false);
                        SetIsBusySending(false);

                        _dispatchProvider.Dispatch(() =>
                        {
                            ContainsRestrictedDomains = true;
                        });
                        break;
                    case SendMessageExceptionCode.SendFailedWithPatientNotFound:
                        SetRetryButtonVisibility(false);
                        SetIsBusySending(false);

                        _dispatchProvider.Dispatch(() =>
                        {
                            InvalidPatient = true;
                        });
                        break;
                    default:
                        SetRetryButtonVisibility(false);
                        SetIsBusySending(false);

                        _dispatchProvider.Dispatch(() =>
                        {
                            PatientNotOnSkyLink = true;
                        });
                        break;
                }
                
                // Reached after every coded send failure, but not on success or on a generic
                // exception.
                DeleteOrExpirePreviousEntry();
            }
            catch (Exception e)
            {
                var defaultErrorMessage = new BuddyErrorMessage(BuddyErrorMessageId.BUD_ERROR_PROBLEM_SENDING_MESSAGE);
                
                BuddyWindowHelpers.ShowDialogAndBringToFront(SendMessageWindow,
                    defaultErrorMessage.Header, defaultErrorMessage.Message, e.Message,
                    (int)defaultErrorMessage.MessageBoxButton,
                    (int)defaultErrorMessage.MessageBoxImage, _serviceLocator);
                
                // The generic failure path is the only one here that makes retry visible.
                SetRetryButtonVisibility(true);
                SetIsBusySending(false);
            }
	    }

        private async Task Resend(string messageId,
            SendMessageParameters sendMessageParameters)
        {
            // The add-to-patient-record option is shown only when
            // IsCreatingMessageToDsFromGpDocument returns true.
            SetAddAttachmentToPatientRecordVisibility(IsCreatingMessageToDsFromGpDocument());

            SetIsBusySending();
            SetRetryButtonVisibility(false);

            // The upload success and failure handlers carry the resend flow on from here.
            _addAttachmentToPatientRecordViewModel.AttachmentUploaded += OnAttachmentUploaded;
            _addAttachmentToPatientRecordViewModel.AttachmentUnsuccessful += OnAttachmentUnsuccessfulUpload;
        }
    }
}
