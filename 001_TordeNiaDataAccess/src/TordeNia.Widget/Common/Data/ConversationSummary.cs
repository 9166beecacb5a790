/*
 * Holds one conversation's list-level summary: patient name, message previews and times, delivery
 * state, status, video-call flag, PQ summary and read flag. Values are fixed at construction by
 * code in the same assembly, except the read flag, which SetIsRead can change afterwards.
 * RecentMessageDateTime falls back to the initial message time when no recent time was supplied.
 */
using System;

using TordeNia.DataAccess.InTray;

namespace TordeNia.Widget.Common.Data
{
    public struct ConversationSummary : IConversationSummary
    {
        internal ConversationSummary(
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
            _recentMessageDateTime = recentMessageDateTime;
            InitialMessagePreview = initialMessagePreview;
            InitialMessageDateTime = initialMessageDateTime;
            DeliveryStatus = deliveryStatus;
            DeliveryTime = deliveryTime;
            Status = status;
            IsVideoCall = isVideoCall;
            Pq = pq;
            _isRead = isRead;
        }

        public string ConversationId { get; }
        public string PatientConnectId { get; }

        public string Title { get; }
        public string FirstName { get; }
        public string LastName { get; }

        /// <summary>
        /// DateTime.MinValue here means no recent message time was given, and the getter treats it
        /// as unset.
        /// </summary>
        private readonly DateTime _recentMessageDateTime;
        public DateTime RecentMessageDateTime
        {
            get
            {
                // If the recent time is MinValue and InitialMessageDateTime holds a time, that
                // time is returned. If both are missing the result is MinValue again, which sorts
                // as the oldest.
                var isDefault = _recentMessageDateTime == DateTime.MinValue;

                if (!isDefault)
                {
                    return _recentMessageDateTime;
                }

                var age = InitialMessageDateTime;

                if (!age.HasValue)
                {
                    return DateTime.MinValue;
                }

                age = InitialMessageDateTime;
                return age.Value;
            }
        }

        public string RecentMessagePreview { get; }

        public DateTime? InitialMessageDateTime { get; }
        public string InitialMessagePreview { get; }

        public string DeliveryStatus { get; }
        public DateTime? DeliveryTime { get; }

        public ConversationStatus Status { get; }
        public bool IsVideoCall { get; }
        public PqSummary Pq { get; }

        private bool _isRead;
        public bool IsRead => _isRead;

        /// <summary>
        /// As this is a struct, the change applies only to the instance it is called on; a copy
        /// taken from a list or returned by a property keeps its old IsRead.
        /// </summary>
        public void SetIsRead(bool value)
        {
            _isRead = value;
        }
    }
}
