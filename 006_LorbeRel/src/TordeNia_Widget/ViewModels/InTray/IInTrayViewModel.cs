/*
 * Contract for the in-tray view model and two interfaces it uses. It exposes the conversation
 * list, the selected conversation, message and status filters, paging and refresh commands, and
 * commands to close, reopen or file a conversation to the patient record. Through
 * IMessageCommandHandler it also opens or downloads attachments, and ICleanable adds a clean-up
 * contract.
 */
using TordeNia.DataAccess.InTray;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.ViewModels;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TordeNia.Widget.ViewModels.InTray;

public interface IInTrayViewModel : IViewModel, INotifyPropertyChanged, IMessageCommandHandler, ICleanable
{
    #region bindings

    /// <summary>
    /// ObservableCollection, so bound views update as conversations are added or removed.
    /// </summary>
    ObservableCollection<IInTrayConversationViewModel> Conversations { get; }

    public IInTrayConversationViewModel SelectedConversation { get; set; }

    public ConversationFilter MessageFilter { get; set; }

    bool IsUpdatingConversation { get; }

    string PopUpText { get; }

    public bool ShouldIncludeAttachments { get; set; }

    ConversationStatusFilter ConversationStatusFilter { get; set; }

    /// <summary>
    /// Track whether more conversations are available.
    /// </summary>
    bool AreMoreConversationsAvailable { get; }

    #endregion bindings

    #region Commands

    ICommand CloseConversationCommand { get; }

    ICommand ReOpenConversationCommand { get; }

    ICommand AddMessageToPatientRecordCommand { get; }

    ICommand GetMoreConversationsCommand { get; }

    ICommand RefreshConversationsCommand { get; }

    #endregion Commands
}

#region interfaces

public interface IMessageCommandHandler
{
    /// <summary>
    /// Open an attachment.
    /// </summary>
    Task OpenAttachmentAsync(GetMessageAttachmentRequest request);

    /// <summary>
    /// Download an attachment: save an attachment to selected location, but do not open and display the attachment.
    /// </summary>
    Task DownloadAttachmentAsync(GetMessageAttachmentRequest request);
}

/// <summary>
/// Read-only details of one message attachment plus its view and download commands; both handler
/// methods take a GetMessageAttachmentRequest.
/// </summary>
public interface IMessageAttachmentViewModel
{
    public string Id { get; }

    public string FileName { get; }

    /// <summary>
    /// A long, so sizes above the int range still fit.
    /// </summary>
    public long AttachmentSizeInBytes { get; }

    public string Status { get; }

    public string MessageId { get; }

    public string PatientId { get; }

    public bool IsExpired { get; }

    public ICommand ViewAttachmentCommand { get; }

    public ICommand DownloadAttachmentCommand { get; }
}

#endregion interfaces
