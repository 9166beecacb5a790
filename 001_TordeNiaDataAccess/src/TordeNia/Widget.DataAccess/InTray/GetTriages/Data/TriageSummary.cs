/*
 * Immutable summary of one conversation, exposed through IConversationSummary. The constructor is
 * internal, so only this assembly can build one. It copies each argument into a get-only property
 * without checks, so nulls pass through unchanged.
 */
using System;
using TordeNia.Widget.Common.Data;
using TordeNia.DataAccess.InTray;

namespace TordeNia.DataAccess.Data
{
  /// <summary>
  /// As a struct, default(TriageSummary) can exist. It has null strings, false flags, the zero enum
  /// value and DateTime.MinValue for RecentMessageDateTime.
  /// </summary>
  public readonly struct TriageSummary : IConversationSummary
  {
    internal TriageSummary(
      string conversationId,
      string patientConnectId,
      string title,
      string firstName,
      string lastName,
      string recentMessagePreview,
      DateTime recentMessageDateTime,
      string initialMessagePreview,
      DateTime? initialMessageDateTime,
      string deliveryStatus,
      DateTime? deliveryTime,
      ConversationStatus status,
      bool isVideoCall,
      PqSummary pq,
      bool isRead)
    {
      ConversationId = conversationId;
      PatientConnectId = patientConnectId;
      Title = title;
      FirstName = firstName;
      LastName = lastName;
      RecentMessagePreview = recentMessagePreview;
      RecentMessageDateTime = recentMessageDateTime;
      InitialMessagePreview = initialMessagePreview;
      InitialMessageDateTime = initialMessageDateTime;
      DeliveryStatus = deliveryStatus;
      DeliveryTime = deliveryTime;
      Status = status;
      IsVideoCall = isVideoCall;
      Pq = pq;
      IsRead = isRead;
    }

    public string ConversationId { get; }
    public string PatientConnectId { get; }
    public string Title { get; }
    public string FirstName { get; }
    public string LastName { get; }
    /// <summary>
    /// The recent-message time is required, while the initial-message and delivery times are
    /// nullable and may be absent.
    /// </summary>
    public DateTime RecentMessageDateTime { get; }
    public string RecentMessagePreview { get; }
    public DateTime? InitialMessageDateTime { get; }

    public string InitialMessagePreview { get; }
    
    public string DeliveryStatus { get; }
    public DateTime? DeliveryTime { get; }

    public ConversationStatus Status { get; }
    public bool IsVideoCall { get; }
    public PqSummary Pq { get; }
    public bool IsRead { get; }
  }
}
