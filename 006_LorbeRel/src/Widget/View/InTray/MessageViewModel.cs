/*
 * Abstract base for an in-tray message entry that holds content, author, attachments and delivery
 * details, and picks which recipient address to show from the channel the message was sent on.
 * Delivery-related properties raise change notifications through SetProperty. Id, text, author,
 * creation and read fields are plain auto-properties that raise nothing when reassigned.
 * Subclasses supply AuthorType.
 */
using System;
using System.Collections.ObjectModel;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.ViewModels;
using TordeNia.Widget.ViewModels.InTray;

namespace TordeNia.Widget.InTray
{
    public abstract class MessageViewModel : ViewModelBase, IMessageViewModel
    {
        private MessageFilingStatus _filingStatus;
        private string _recipientPhoneNumber;
        private string _recipientEmailAddress;
        private string _sentViaChannel;
        private string _deliveryStatus;
        private DateTime? _deliveryTime;

        protected MessageViewModel()
        {
            // Created once and exposed get-only, so bindings keep the same collection; callers add
            // and remove items rather than replacing it.
            Attachments = new ObservableCollection<IAttachmentViewModel>();
        }

        public ObservableCollection<IAttachmentViewModel> Attachments { get; }
        
        public string Id { get; set; }

        public string MessageText { get; set; }

        public PersonViewModel Author { get; set; }

        public DateTime CreationTime { get; set; }
        public abstract MessageAuthorType AuthorType { get; }
        public MessageFilingStatus FilingStatus
        {
            get => _filingStatus;
            set => SetProperty(ref _filingStatus, value);
        }

        public string RecipientPhoneNumber
        {
            get => _recipientPhoneNumber;
            set => SetProperty(ref _recipientPhoneNumber, value);
        }

        public string RecipientEmailAddress
        {
            get => _recipientEmailAddress;
            set => SetProperty( ref _recipientEmailAddress, value);
        }

        public string SentViaChannel
        {
            get => _sentViaChannel;
            set => SetProperty(ref _sentViaChannel, value);
        }

        public string DeliveryStatus
        {
            get => _deliveryStatus;
            set => SetProperty(ref _deliveryStatus, value);
        }

        public DateTime? DeliveryTime
        {
            get => _deliveryTime;
            set => SetProperty(ref _deliveryTime, value);
        }

        public DateTime? SentAt { get; set; }

        public int ReadById { get; set; }
        public string ReadByName { get; set; }

        public DateTime? ReadTime { get; set; }

        /// <summary>
        /// Computed afresh on each read from SentViaChannel and the two stored addresses.
        /// </summary>
        public string RecipientDetails
        {
            get
            {
                // The match ignores case, so "SMS" gives RecipientPhoneNumber and "E-Mail" gives
                // RecipientEmailAddress. Unknown channels fall back to the phone number.
                // SentViaChannel must be set before this is read, since ToLower on a null string
                // throws NullReferenceException.
                switch (SentViaChannel.ToLower())
                {
                    case "sms":
                    {
                        return RecipientPhoneNumber;
                    }
                    case "email":
                    case "e-mail":
                    {
                        return RecipientEmailAddress;
                    }
                    case "app":
                    {
                        return "App";
                    }
                    default:
                    {
                        return RecipientPhoneNumber;
                    }
                }
            }
        }
    }
}
