using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Common.Data;


namespace TordeNia.Widget.ViewModels.InTray
{
    /// <summary>
    /// Interface for Message view model that is shared with clinical systems.
    /// Refer to MessageViewModel for indivudal properties descriptions. 
    /// </summary>
    public interface IMessageViewModel: IViewModel, INotifyPropertyChanged
    {
        string Id { get; set; }

        string MessageText { get; set; }

        MessageAuthorType AuthorType { get; }

        /// <summary>
        /// Typed to the concrete PersonViewModel, not IPersonViewModel, so implementations are tied
        /// to that class.
        /// </summary>
        PersonViewModel Author { get; set; }

        DateTime CreationTime { get; set; }

        ObservableCollection<IAttachmentViewModel> Attachments { get; }

        MessageFilingStatus FilingStatus { get; }

        string RecipientPhoneNumber { get;  }

        string RecipientEmailAddress { get; }

        string SentViaChannel { get; }

        /// <summary>
        /// An int, while the other ids in these interfaces are strings.
        /// </summary>
        int ReadById { get; }

        string ReadByName { get; }

        /// <summary>
        /// ReadTime and SentAt are nullable, so consumers must handle a missing value.
        /// </summary>
        DateTime? ReadTime { get; }

        DateTime? SentAt { get; }
    }
}
