/*
 * Outgoing messages, always clinician-authored, turn raw delivery data into one readable status
 * line and a failure flag for the view. The caller passes the status string, channel and
 * timestamps to SetDeliveryStatus, which chooses a sentence by status and names the channel
 * through GetFormattedDeliveryChannel. Every timestamp is converted to local time before it is
 * shown.
 */
using System;
using System.Globalization;
using TordeNia.Widget.Common.Data;

namespace TordeNia.Widget.InTray
{
    public class OutgoingMessageViewModel : MessageViewModel
    {
        /// <summary>
        /// SetDeliveryStatus matches against these constants exactly and with case, so "Delivered"
        /// falls to the default branch.
        /// </summary>
        private const string DeliveredStatus = "delivered";
        private const string ScheduledStatus = "scheduled";
        private const string FailedStatus    = "failed";
        private const string ExpiredStatus   = "expired";

        private bool _isFailed;
        private string _deliveryStatusText;

        public OutgoingMessageViewModel()
        {
        }

        public override MessageAuthorType AuthorType => MessageAuthorType.Clinician;

        public string DeliveryStatusText
        {
            get => _deliveryStatusText;
            private set => SetProperty(ref _deliveryStatusText, value);
        }

        public bool IsFailed
        {
            get => _isFailed;
            private set => SetProperty(ref _isFailed, value);
        }

        /// <summary>
        /// Each call overwrites DeliveryStatusText. Only the failed and expired branches touch
        /// IsFailed, and both set it to true. sentViaChannel must be non-null whenever
        /// deliveryStatus is non-null, because the channel formatter lowercases it.
        /// </summary>
        public void SetDeliveryStatus(string deliveryStatus, string sentViaChannel, DateTime messageDateTime, DateTime? sentAtTime, DateTime? deliveryTime, DateTime? readAtTime)
        {
            switch (deliveryStatus)
            {
                case DeliveredStatus:
                {
                    // Read state comes from readAtTime alone, and the delivery time is added only
                    // when known. For example, an unread email delivered at 09:00 UTC, seen in a
                    // UTC+1 zone, gives "Message delivered at" the 10:00 local time "via Email",
                    // with no read suffix.
                    if (readAtTime != null)
                    {
                        if (deliveryTime == null)
                        {
                            DeliveryStatusText = $"Message delivered via {GetFormattedDeliveryChannel(sentViaChannel)} (read)";
                        }
                        else
                        {
                            DeliveryStatusText = $"Message delivered at {deliveryTime.Value.ToLocalTime()} via {GetFormattedDeliveryChannel(sentViaChannel)} (read)";
                        }
                    }
                    else
                    {
                        if (deliveryTime == null)
                        {
                            DeliveryStatusText = $"Message delivered via {GetFormattedDeliveryChannel(sentViaChannel)} (not yet read)";
                        }
                        else
                        {
                            DeliveryStatusText = $"Message delivered at {deliveryTime.Value.ToLocalTime()} via {GetFormattedDeliveryChannel(sentViaChannel)}";
                        }
                    }

                    break;
                }
                case ScheduledStatus:
                {
                    DeliveryStatusText = $"Message queued via {GetFormattedDeliveryChannel(sentViaChannel)} at {messageDateTime.ToLocalTime()}";
                    break;
                }
                case FailedStatus:
                {
                    // The recorded send time is preferred, and the message's own timestamp is used
                    // when no send time exists.
                    if (sentAtTime != null)
                    {
                        DeliveryStatusText = $"Failed to deliver at {sentAtTime.Value.ToLocalTime()} via {GetFormattedDeliveryChannel(sentViaChannel)}";
                    }
                    else
                    {
                        DeliveryStatusText = $"Failed to deliver at {messageDateTime.ToLocalTime()} via {GetFormattedDeliveryChannel(sentViaChannel)}";
                    }

                    IsFailed = true;

                    break;
                }
                case ExpiredStatus:
                {
                    // Expired messages get the same wording as failed ones and are flagged as
                    // failed as well.
                    if (sentAtTime != null)
                    {
                        DeliveryStatusText = $"Failed to deliver at {sentAtTime.Value.ToLocalTime()} via {GetFormattedDeliveryChannel(sentViaChannel)}";
                    }
                    else
                    {
                        DeliveryStatusText = $"Failed to deliver at {messageDateTime.ToLocalTime()} via {GetFormattedDeliveryChannel(sentViaChannel)}";
                    }

                    IsFailed = true;

                    break;
                }
                default:
                {
                    // Any other status is title-cased for display, so "sent" becomes "Message was
                    // Sent at … via SMS". A null status gives an empty string and never reaches
                    // the channel formatter.
                    DeliveryStatusText = deliveryStatus == null
                        ? ""
                        : $"Message was {CultureInfo.CurrentCulture.TextInfo.ToTitleCase(deliveryStatus)} at {messageDateTime.ToLocalTime()} via {GetFormattedDeliveryChannel(sentViaChannel)}";
                    break;
                }
            }
        }

        private string GetFormattedDeliveryChannel(string sentViaChannel)
        {
            // Lowercasing makes the match ignore case. An unrecognised channel such as "fax" is
            // shown as SMS, which matches the base class's RecipientDetails falling back to the
            // phone number.
            string messageDeliveryChannel = sentViaChannel.ToLower();
            switch (messageDeliveryChannel)
            {
                case "sms":
                {
                    return "SMS";
                }
                case "email":
                case "e-mail":
                {
                    return "Email";
                }
                case "app":
                {
                    return "App";
                }
                default:
                {
                    return "SMS";
                }
            }
        }
    }
}
