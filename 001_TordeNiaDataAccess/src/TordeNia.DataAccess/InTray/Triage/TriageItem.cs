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
                var type = RequestType.ToLower();

                switch (type)
                {
                    case BusinessConstants.TriageTypeAppointment:
                        return TriageTypeFilter.Appointment;
                    case BusinessConstants.TriageTypeAdvice:
                        return TriageTypeFilter.Advice;
                    case BusinessConstants.TriageTypeDocument:
                        return TriageTypeFilter.Document;
                }

                return TriageTypeFilter.Document;
            }
        }


        [JsonProperty("flagged")]
        public string FlaggedValue { get; set; }

        public TriageFlagFilter Flagged
        {
            get
            {
                var flag = FlaggedValue;

                if (flag == BusinessConstants.TriageFlaggedNoFlag)
                    return TriageFlagFilter.NoFlag;

                if (flag == BusinessConstants.TriageFlaggedFlagged)
                    return TriageFlagFilter.Flagged;

                if (flag == BusinessConstants.TriageFlaggedPriority)
                    return TriageFlagFilter.Priority;

                return TriageFlagFilter.NoFlag;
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
                var date = DoneAt;
                if (date.HasValue)
                    return TriageStatusFilter.Completed;

                date = ArchivedAt;
                if (date.HasValue)
                    return TriageStatusFilter.Archived;

                return TriageStatusFilter.New;
            }
        }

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
