/*
 * Resends a message and reports the outcome to the user. The send parameters are fetched, the
 * message is sent, and a sent-confirmation view is filled from those parameters. If this is a
 * resend, the original message's failed flag is toggled before the window closes. A
 * SendMessageException is handled according to its delivery status, either by prompting through
 * the dispatch provider or by showing an error dialog. Whatever the outcome, the finally block
 * resets the send state and detaches the send and retry handlers from the attachment view model.
 */
using System;
using TordeNia.Widget;
using System.Threading.Tasks;
using TordeNia.Widget.DataAccess.Messaging;
using TordeNia.Widget.DataAccess;

namespace TordeNia.Widget.MessagingWindow
{
    public partial class SendMessageViewModel: SendMessageViewModelBase, ISendMessageViewModel
    {
        #region Implementation of ISendMessageViewModel

        public async Task ResendMessage()
        {
            try
            {
                // The repository lookup is awaited before sending. SendMessage then gets a new
                // CancellationTokenSource, so each attempt, including a recursive retry, starts
                // with its own token.
                await _messagingRepository.GetSendMessageParameters(messageId);
                await SendMessage(messageId, sendMessageParameters, new System.Threading.CancellationTokenSource());

                // The sender shown falls back to Message.Sender when GpPracticeName is null. The
                // body, subject, contact details, attachment info and email flag are all passed
                // from the same parameters object.
                this._messageSentViewModel.ShowMessageSent
                (
                    sendMessageParameters.Message.Body,
                    sendMessageParameters.Message.Subject,
                    sendMessageParameters.GpPracticeName ?? sendMessageParameters.Message.Sender,
                    sendMessageParameters.SenderContactDetails,
                    null,
                    sendMessageParameters.Message.AttachmentInfo,
                    sendMessageParameters.ResendMessageAsEmail
                );
                // The in-tray update targets _originalMessageId rather than messageId. It only
                // runs after the send has completed without throwing.
                if (_isResend)
                {
                    var result = await _inTrayRepository.ToggleFailedMessageFlag(_originalMessageId);
                }

                // The window is closed with the sent view model, and only after the flag toggle
                // has been awaited.
                this.CloseMessageWindow(_messageSentViewModel);
            }
            catch (SendMessageException ex)
            {
                // Only SendMessageException is caught here. Any other exception still runs the
                // finally block and then propagates to the caller.
                switch (ex.MessageDeliveryStatus)
                {
                    case (MessageDeliveryStatus.BookingMissingRequiredInformation):
                        // Each handled status first hides the sending controls and clears
                        // IsSending, before any prompt is scheduled.
                        this.VisibleSendingControls = false;
                        this.IsSending = false;
                        // The informational message runs through the dispatch provider.
                        // CancelClose on the base class is called only after
                        // ShowMessageAndLogResult has completed.
                        _dispatchProvider.Invoke(async () =>
                        {
                            await _userMessageProvider.ShowMessageAndLogResult
                            (
                                this,
                                ex.Message
                            );
                            base.CancelClose();
                        });
                        this.CloseMessageWindow(this);
                        break;

                    // This case and the next two differ only in the question text. Confirming
                    // calls ResendMessage again, which repeats the whole flow, including this
                    // error handling. Declining closes the window.
                    case (MessageDeliveryStatus.ProviderNotAvailable):
                        this.VisibleSendingControls = false;
                        this.IsSending = false;
                        _dispatchProvider.Invoke(async () =>
                        {
                            if (await _userConfirmationProvider.ShowUserConfirmation
                            (
                                this,
                                Strings.RetryMessageToOtherOptions_Question,
                                Strings.SendMessageFailed_Caption
                            ))
                            {
                                await ResendMessage();
                            }
                            else
                            {
                                this.CloseMessageWindow(this);
                            }
                        });
                        break;

                    case (MessageDeliveryStatus.ProviderException):
                        this.VisibleSendingControls = false;
                        this.IsSending = false;
                        _dispatchProvider.Invoke(async () =>
                        {
                            if (await _userConfirmationProvider.ShowUserConfirmation
                            (
                                this,
                                Strings.MessageProviderError_Question,
                                Strings.SendMessageFailed_Caption
                            ))
                            {
                                await ResendMessage();
                            }
                            else
                            {
                                this.CloseMessageWindow(this);
                            }
                        });
                        break;

                    case (MessageDeliveryStatus.Rejected):
                        this.VisibleSendingControls = false;
                        this.IsSending = false;
                        _dispatchProvider.Invoke(async () =>
                        {
                            if (await _userConfirmationProvider.ShowUserConfirmation
                            (
                                this,
                                Strings.ConfirmResendMessage_Question,
                                Strings.SendMessageFailed_Caption
                            ))
                            {
                                await ResendMessage();
                            }
                            else
                            {
                                this.CloseMessageWindow(this);
                            }
                        });
                        break;

                    // Any other status shows a provider error dialog owned by MessageWindow. The
                    // inner exception text is replaced by an empty string when there is none. The
                    // window is left open with the sending controls hidden.
                    default:
                        {
                            ProviderExceptionMessage.Show
                            (
                                Strings.SendMessageError_Source,
                                ex.Message,
                                ex.InnerException?.Message ?? string.Empty,
                                Strings.SendMessageError_Caption,
                                Strings.SendMessageError_Details,
                                this.MessageWindow
                            );
                            this.VisibleSendingControls = false;
                            this.IsSending = false;
                            break;
                        }
                }
            }
            finally
            {
                // This block runs on success, on a handled failure and on an unhandled exception
                // alike. After any call, OnSendRequested and OnRetryRequested are unsubscribed
                // from the attachment view model.
                this.ResetSendState();
                _addAttachmentToPatientRecordViewModel.SendRequested -= OnSendRequested;
                _addAttachmentToPatientRecordViewModel.RetryRequested -= OnRetryRequested;
            }
        }

        #endregion
    }
}
