/*
 * Contract for one in-tray conversation row: patient identity and demographics, message list and
 * preview, status and filter, filing state and selection. Some values are get-only here and change
 * through UpdateDetail or the Set methods, and INotifyPropertyChanged lets bound views follow
 * those changes.
 */
using TordeNia.DataAccess.InTray;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TordeNia.Widget.ViewModels.InTray;

public interface IInTrayConversationViewModel : IViewModel, INotifyPropertyChanged
{
    ObservableCollection<IMessageViewModel> Messages { get; }

    string ConversationId { get; set; }

    string PatientId { get; set; }

    string NhsNumber { get; set; }

    string PatientGender { get; set; }

    string Title { get; set; }

    /// <summary>
    /// Not nullable, unlike MessageDateTime, so every conversation carries a birth date value.
    /// </summary>
    DateTime DateOfBirth { get; set; }

    /// <summary>
    /// Gets the patient age.
    /// </summary>
    int PatientAge { get; }

    bool IsSparse { get; set; }
    string FirstName { get; set; }
    string LastName { get; set; }

    DateTime? MessageDateTime { get; set; }

    string MessagePreview { get; }

    /// <summary>
    /// Gets or sets the conversation status filter
    /// </summary>
    ConversationStatusFilter ConversationStatusFilter { get; set; }

    string PatientClinicalSystemId { get; }

    ConversationStatus Status { get; set; }

    bool IsVideoCall { get; set; }

    bool CanAddAttachments { get; }

    /// <summary>
    /// Held as a string rather than a DateTime, so any parsing is left to the implementation.
    /// </summary>
    string LastReadDateTime { get; set; }

    string FilingMessage { get; }

    MessageFilingStatus FilingStatus { get; }

    bool HasStatusChanges { get; }

    string LastStatusChangedByName { get; }

    DateTime LastStatusChangeTime { get; }

    bool IsSelected { get; set; }

    /// <summary>
    /// Refreshes this row's details from a Conversation data object.
    /// </summary>
    void UpdateDetail(Conversation conversation);

    /// <summary>
    /// FilingStatus and FilingMessage have no setters here; callers change them through this method
    /// or SetMessageFilingStatus.
    /// </summary>
    void SetFilingStatusTransactionError();

    void SetMessageFilingStatus(ConversationMessage message);

    /// <summary>
    /// MessagePreview is get-only, so callers pass the full text here and the implementation
    /// derives the preview from it.
    /// </summary>
    void SetMessagePreview(string fullText);
}
