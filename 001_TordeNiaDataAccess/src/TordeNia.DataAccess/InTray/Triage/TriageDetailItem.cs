/*
 * Holds the JSON shape of a single triage conversation for Newtonsoft.Json. TriageDetailItem is
 * the root, nesting the patient details, the triage request with its question-and-answer pairs and
 * history, and the attachments, notices and read codes. Each property is bound by its JsonProperty
 * name. A C# property can therefore be renamed without touching the JSON, while changing an
 * attribute string changes the wire format.
 */
using System;
using System.Collections.Generic;
using TordeNia.DataAccess.Data;
using TordeNia.Widget.Common.Data;
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.InTray.Triage
{
    public class TriageDetailItem : IConversation
    {
        public TriageDetailItem()
        {
        }

        [JsonProperty("patient")]
        public Patient Patient { get; set; }

        [JsonProperty("triage")]
        public TriageContents Triage { get; set; }

        /// <summary>
        /// Ignore drops a null Assigned when serializing and skips a JSON null when reading, which
        /// leaves the property null.
        /// </summary>
        [JsonProperty("assigned", NullValueHandling = NullValueHandling.Ignore)]
        public Assigned Assigned { get; set; }
        
        /// <summary>
        /// Unlike HistoryDetails.Attachments, this list and the other lists here have no
        /// initializer, so they stay null when their property is absent from the JSON.
        /// </summary>
        [JsonProperty("attachments")]
        public List<Attachment> Attachments { get; set; }
        
        [JsonProperty("notices")]
        public List<Notice> Notices { get; set; }
        
        [JsonProperty("readCodes")]
        public List<ReadCode> ReadCodes { get; set; }
    }

    public class Patient
    {
        public Patient()
        {
        }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("age")]
        public int Age { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        /// <summary>
        /// This is non-nullable, so an absent value leaves DateTime.MinValue and a JSON null fails
        /// to deserialize.
        /// </summary>
        [JsonProperty("dateOfBirth")]
        public DateTime DateOfBirth { get; set; }

        [JsonProperty("patientId")]
        public string PatientId { get; set; }

        [JsonProperty("nhsNumber")]
        public string NhsNumber { get; set; }

        [JsonProperty("mobileNumber")]
        public string MobileNumber { get; set; }
    }

    public class TriageContents
    {
        public TriageContents()
        {
        }

        [JsonProperty("id")]
        public string TriageId { get; set; }

        [JsonProperty("requestType")]
        public string RequestType { get; set; }

        [JsonProperty("sendAt")]
        public DateTime SendAt { get; set; }

        /// <summary>
        /// Kept here as a raw string and not parsed into a TriageFlagFilter, unlike
        /// TriageItem.Flagged.
        /// </summary>
        [JsonProperty("flagged")]
        public string Flagged { get; set; }

        [JsonProperty("topic")]
        public string Topic { get; set; }

        /// <summary>
        /// Nullable, so a missing or null date reads as no value; SendAt, by contrast, cannot hold
        /// null.
        /// </summary>
        [JsonProperty("doneAt")]
        public DateTime? DoneAt { get; set; }

        [JsonProperty("archivedAt")]
        public DateTime? ArchivedAt { get; set; }

        [JsonProperty("requests")]
        public List<RequestDetails> Requests { get; set; }

        [JsonProperty("history")]
        public List<HistoryDetails> History { get; set; }
    }

    public class RequestDetails
    {
        public RequestDetails()
        {
        }

        [JsonProperty("request")]
        public string Request { get; set; }

        [JsonProperty("answer")]
        public string Answer { get; set; }
    }

    public class HistoryDetails
    {
        public HistoryDetails()
        {
        }

        /// <summary>
        /// Initialized so that history entries without attachments give an empty list rather than
        /// null.
        /// </summary>
        [JsonProperty("attachments")]
        public List<Attachment> Attachments { get; set; } = new List<Attachment>();
        
        [JsonProperty("type")]
        public string Type { get; set; }
        
        [JsonProperty("text")]
        public string Text { get; set; }
        
        [JsonProperty("from")]
        public string From { get; set; }
        
        [JsonProperty("datetime")]
        public DateTime DateTime { get; set; }
    }

    public class Notice
    {
        public Notice()
        {
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("author")]
        public string Author { get; set; }

        [JsonProperty("deletable")]
        public bool Deletable { get; set; }
    }

    public class ReadCode
    {
        public ReadCode()
        {
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
    }

    public class Attachment
    {
        public Attachment()
        {
        }

        /// <summary>
        /// Read from "uuid"; a value that is not a valid GUID makes deserialization fail.
        /// </summary>
        [JsonProperty("uuid")]
        public Guid Id { get; set; }

        [JsonProperty("filename")]
        public string Filename { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Ignore lets a JSON null be skipped, so the bool keeps its false default instead of
        /// failing to convert null.
        /// </summary>
        [JsonProperty("expired", NullValueHandling = NullValueHandling.Ignore)]
        public bool Expired { get; set; } = false;
    }
}
