/*
 * Turns a message view model into a read-only conversation message source. The constructor reads
 * each needed view-model value once into get-only properties. Along the way it converts the author
 * type to a key and the filing status to text. It builds new attachment records through
 * GetAttachments.
 */
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.DataAccess.InTray;
using System.Linq;

namespace TordeNia.Widget.ViewModels.InTray
{
    public class MessageVieModelToSourceMapper : IMessageVieModelToSourceMapper, IConversationMessageSource
    {
        public MessageVieModelToSourceMapper(IMessageViewModel vm)
        {
            Id = vm.Id;
            MessageText = vm.MessageText;
            AuthorType = MessageAuthorTypeFactory.GetKey(vm.AuthorType);
            // Null-conditional access means a message with no author gets null for the title and
            // both names, instead of throwing.
            AuthorTitle = vm.Author?.Title;
            AuthorFirstName = vm.Author?.FirstName;
            AuthorLastName = vm.Author?.LastName;
            CreatedAt = vm.CreationTime;
			SentAt = vm.SentAt;
            FilingStatus = vm.FilingStatus.ToString();
            // ToArray copies the attachment list at construction, so later changes to the view
            // model's collection do not reach this object.
            Attachments = GetAttachments(vm.Attachments.ToArray());
            RecipientPhoneNumber = vm.RecipientPhoneNumber;
            RecipientEmailAddress = vm.RecipientEmailAddress;
            SentViaChannel = vm.SentViaChannel;
            ReadById = vm.ReadById;
            ReadByName = vm.ReadByName;
            ReadTime = vm.ReadTime;
        }
        
        public string Id { get; }
        public string MessageText { get; }
        public string AuthorType { get; }
        public string AuthorTitle { get; }
        public string AuthorFirstName { get; }
        public string AuthorLastName { get; }
        public System.DateTime CreatedAt { get; }
		public System.DateTime? SentAt { get; }
        public string FilingStatus { get; }
        public AttachmentSource[] Attachments { get; }
        public VideoCall VideoCall { get; }
        public string RecipientPhoneNumber { get; }
        public string RecipientEmailAddress { get; }
        public string SentViaChannel { get; }
        public System.DateTime? DeliveryTime { get; }
        public string DeliveryStatus { get; }
        public int? ReadById { get; }
        public string ReadByName { get; }
        public System.DateTime? ReadTime { get; }
        public TordeNia.DataAccess.Data.Assigned Assigned { get; }

        /// <summary>
        /// Each attachment view model becomes a new AttachmentSource, and its size is copied from
        /// AttachmentSizeInBytes. An empty input gives an empty array.
        /// </summary>
        private AttachmentSource[] GetAttachments(IAttachmentViewModel[] attachments)
        {
            return attachments.Select(vm =>
            {
                var source = new AttachmentSource();
                source.Id = vm.Id;
                source.FileName = vm.FileName;
                source.FileSizeInBytes = vm.AttachmentSizeInBytes;
                source.Status = vm.Status;
                source.IsExpired = vm.IsExpired;
                return source;
            }).ToArray();
        }
    }
}
