/*
 * Holds one in-tray message for display, with its text, author, time, attachments and filing
 * status. Of the settable properties, only FilingStatus goes through the base class's SetProperty.
 */
namespace TordeNia.Widget.ViewModels.InTray
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using Common.Data;
    using Common.ViewModels;
    using Video;

    public class MessageViewModel: ViewModelBase, IMessageViewModel
    {
        public string Id { get; set; }

        public string MessageText { get; set; }

        public MessageAuthorType AuthorType { get; set; }

        public PersonViewModel Author { get; set; }

        public System.DateTime CreationTime { get; set; }

        public ObservableCollection<IMessageAttachmentViewModel> Attachments { get; } = new ObservableCollection<IMessageAttachmentViewModel>();

        /// <summary>
        /// Only the first attachment with an expiry counts. The result is null when no attachment
        /// has one, "Permanent" when that expiry equals DateTime.MaxValue, and otherwise
        /// "Temporary", even if a later attachment is permanent.
        /// </summary>
        public string AttachmentExpirationText => 

            this.Attachments.Any(a => a.ExpiryTime != null) == false ? null :

                this.Attachments.First(a => a.ExpiryTime != null).ExpiryTime == System.DateTime.MaxValue ? "Permanent" : "Temporary";

        private MessageFilingStatus _filingStatus;
        public MessageFilingStatus FilingStatus
        {
            get => this._filingStatus;
            set
            {
                this.SetProperty(ref this._filingStatus, value);
            }
        }


        public IJoinCallViewModel JoinCallViewModel { get; set; }
    }
}
