/*
 * Contract for the message input view model. It holds the typed message text and an appendix,
 * exposes a composed full text, an input status and an error flag, and manages a bindable
 * attachment collection. Initialize takes SMS and email settings, which sit alongside the
 * read-only size limit, page count and page size. Requests to delete or edit an attachment are
 * raised as events carrying a Guid, while DeleteAttachment removes an attachment by id directly.
 */
using TordeNia.Widget.Common.ViewModels;
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Common.Enums;

namespace TordeNia.Widget.MessagingWindow
{
    public interface IMessageInputViewModel : IEditableViewModel, IViewModel, INotifyPropertyChanged
    {

        int MessageSizeLimit { get; }
        int MaxSmsPages { get; }
        int SmsPageSize { get; }

        string MessageText { get; set; }
        string FullText { get; }
        string AppendixTextPreview { get; set; }
        string Appendix { get; set; }

        string InputStatus { get; }
        bool HasInputError { get; }

        /// <summary>
        /// Being an ObservableCollection, it raises collection-change notifications, so bound views
        /// update when attachments are added or removed.
        /// </summary>
        ObservableCollection<IAttachment> Attachments { get; }

        void Initialize(SMSSettings settings,EmailSettings emailSettings);
        void ApplyMarkup(string markup);

        
        void AddAttachment(IAttachment attachment);
        void DeleteAttachment(Guid id);

        string AdditionalTerm { get; set; }

        bool CanAddDefaultTemplate { get; set; }

        event EventHandler<Guid> DeleteAttachmentRequested;
        event EventHandler<Guid> EditAttachmentRequested;

        bool HasAttachments { get; }

        int FileAttachmentCount { get; }
        int MaxFileAttachments { get; }

        void RequeryAttachmentCountInfo();

        PatientContactChannel PatientContactChannel { get; set; }
    }
}
