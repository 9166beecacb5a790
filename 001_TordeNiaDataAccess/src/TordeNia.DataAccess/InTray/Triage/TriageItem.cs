/*
 * Represents one row of a triage list as read from JSON and derives filter values from its raw
 * fields. The request type string becomes a TriageTypeFilter, the flagged string becomes a
 * TriageFlagFilter, and the done and archived dates become a TriageStatusFilter. Get returns a new
 * instance with the stored fields copied across. The derived properties are recomputed from those
 * fields on each read, so they need no copying.
 */
using System;
using TordeNia.DataAccess.Data;
using TordeNia.DataAccess.InTray.Triage;
using TordeNia.Widget.Common.Data;
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.InTray.Triage
{
    public class TriageItem : IConversationSummary
    {
        public TriageItem()
        {
        }
        [JsonProperty("id")]
        public string ConversationId { get; set; }

        [JsonProperty("patientName")]
        public string PatientName { get; set; }

        [JsonProperty("requestType")]
        public string RequestType { get; set; }

        public TriageTypeFilter Type
        {
            get
            {
                // ToLower makes the match case-insensitive, so "Medical" gives Medical. A null
                // RequestType throws NullReferenceException here, and any other text gives
                // Unknown.
                var type = RequestType.ToLower();

                switch (type)
                {
                    case "admin":
                        return TriageTypeFilter.Admin;
                    case "medical":
                        return TriageTypeFilter.Medical;
                    case "prescription":
                        return TriageTypeFilter.Prescription;
                }

                return TriageTypeFilter.Unknown;
            }
        }


        [JsonProperty("flagged")]
        public string FlaggedValue { get; set; }

        public TriageFlagFilter Flagged
        {
            get
            {
                // Matched case-sensitively against the enum member names, so "urgent", an unknown
                // value or null all fall back to Normal.
                var flag = FlaggedValue;

                if (flag == nameof(TriageFlagFilter.Normal))
                    return TriageFlagFilter.Normal;

                if (flag == nameof(TriageFlagFilter.HighPriority))
                    return TriageFlagFilter.HighPriority;

                if (flag == nameof(TriageFlagFilter.Urgent))
                    return TriageFlagFilter.Urgent;

                return TriageFlagFilter.Normal;
            }
        }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("doneAt")]
        public DateTime? DoneAt { get; set; }

        [JsonProperty("archivedAt")]
        public DateTime? ArchivedAt { get; set; }


        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("hasAttachments")]
        public bool HasAttachments { get; set; }

        public TriageStatusFilter Status
        {
            get
            {
                // DoneAt is checked first, so an item with both dates set reports Done, and an
                // item with neither date is Open.
                var date = DoneAt;
                if (date.HasValue)
                    return TriageStatusFilter.Done;

                date = ArchivedAt;
                if (date.HasValue)
                    return TriageStatusFilter.Archived;

                return TriageStatusFilter.Open;
            }
        }

        /// <summary>
        /// Reuses CreatedAt; no separate message timestamp is read from the JSON.
        /// </summary>
        public DateTime RecentMessageDateTime => CreatedAt;

        public TriageItem Get()
        {
            var triage = new TriageItem();
            triage.ConversationId = ConversationId;
            triage.PatientName = PatientName;
            triage.RequestType = RequestType;
            triage.FlaggedValue = FlaggedValue;
            triage.Description = Description;
            triage.DoneAt = DoneAt;
            triage.ArchivedAt = ArchivedAt;
            triage.CreatedAt = CreatedAt;
            triage.HasAttachments = HasAttachments;
            return triage;
        }
    }
}
