using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Common.Data;

namespace TordeNia.Widget.ViewModels.InTray
{
    /// <summary>
    /// Interface for Conversation view model that is shared with clinical systems.
    /// Refer to ConversationViewModel for indivudal properties descriptions. 
    /// </summary>
    public interface IConversationViewModel : IViewModel, INotifyPropertyChanged
    {        
        /// <summary>
        /// Get-only: the collection cannot be swapped, so updates go through its contents, which
        /// raise change notifications for bound views.
        /// </summary>
        ObservableCollection<IMessageViewModel> Messages { get; }

        string ConversationId { get; set; }

        string PatientId { get; set; }

        string NhsNumber { get; set; }

        string PatientGender {get;set;}

        /// <summary>
        /// A read-only string rather than a DateTime; no format is fixed by this interface.
        /// </summary>
        string DateOfBirth { get; }

        //to distinguish between a sparse and not sparse conversation
        bool IsSparse { get; set; }

        DateTime MessageDateTime { get; set; }

        string MessagePreview { get; }

        string PatientClinicalSystemId { get; }

        ConversationStatus Status { get; set; }

        string DeliveryStatus { get; set; }

        /// <summary>
        /// Nullable, unlike MessageDateTime, so consumers must handle a missing delivery time.
        /// </summary>
        DateTime? DeliveryTime { get; set; }

        /// <summary>
        /// A string, unlike the DateTime properties around it; parse before comparing it with them.
        /// </summary>
        string LastReadDateTime { get; set; }

        bool HasStatusChanges { get; }

        string LastStatusChangedByName { get; }

        DateTime LastStatusChangeTime { get; }
   
        bool IsSelected { get; set; }

        bool IsRead { get; set; }

        /// <summary>
        /// Uses the ConversationFilter enum, whose numeric values are fixed explicitly.
        /// </summary>
        ConversationFilter ConversationFilter { get; set; }

        /// <summary>
        /// Sets very message filing status with the provided one.
        /// </summary>
        /// <param name="status">The MessageFilingStatus</param>
        void SetPqFilingStatus(MessageFilingStatus status);

        /// <summary>
        /// Sets filing status of a message with the provided one.
        /// </summary>
        /// <param name="message">A Conversation Message</param>
        void SetMessageFilingStatus(ConversationMessage message);

        /// <summary>
        /// Update Conversation message with full message text.
        /// </summary>
        /// <param name="fullText">The full message text</param>
        void SetMessagePreview(string fullText);

        /// <summary>
        /// Update specific conversation properties.
        /// </summary>
        /// <param name="conversation">The Conversation</param>
        void UpdateDetail(IConversation conversation);

        /// <summary>
        /// Retrieves updated clinical system Id and updates the conversation property.
        /// </summary>
        void RefreshClinicalSystemState();
    }
}
