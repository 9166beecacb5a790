/*
 * Reads one status change entry from JSON and turns its raw "changedTo" text into a
 * ConversationStatus. The lookup is case-insensitive and shared with
 * ConversationStatusUpdateFactory and ConversationSummaryFactory.
 */
using System;
using System.Collections.Generic;
using TordeNia.Widget.Common.Data;
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class ConversationStatusChangeLogSource : IConversationStatusChangeLogSource
    {
        [JsonProperty("clinicianId")]
        public string ClinicianId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("changedAt")]
        public DateTime ChangedAt { get; set; }

        [JsonProperty("changedTo")]
        public string ChangedTo { get; set; }


        /// <summary>
        /// Recomputed from ChangedTo on every read; a null ChangedTo throws inside GetStatus.
        /// </summary>
        public ConversationStatus NewStatus =>
            ConversationStatusHelper.GetStatus(ChangedTo);
    }

    internal static class ConversationStatusHelper
    {
        /// <summary>
        /// Filled once in the static constructor with lowercase keys only, so callers must
        /// lowercase their input before looking it up.
        /// </summary>
        private static readonly Dictionary<string, ConversationStatus> StatusLookup;

        static ConversationStatusHelper()
        {
            var statusLookup = new Dictionary<string, ConversationStatus>();
            statusLookup.Add("open", ConversationStatus.Open);
            statusLookup.Add("closed", ConversationStatus.Closed);
            StatusLookup = statusLookup;
        }
        
        internal static ConversationStatus GetStatus(string status)
        {
            // Example: "Closed" lowers to "closed" and yields Closed, while "pending" finds no key
            // and yields Unknown. The argument must not be null.
            var success = StatusLookup.TryGetValue(status.ToLowerInvariant(), out var matchedStatus);
            if (!success) return ConversationStatus.Unknown;
            return matchedStatus;
        }
    }
}
