/*
 * XML types for an EMIS medical-record event and an attachment. Both derive from IdentType, so
 * their id, guid and organisationRN elements come before their own.
 */
using System;
using System.Xml.Serialization;

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class EventType : IdentType
{
    public string createdByOrganisationSummaryRef { get; set; }
    public EventTypeEventType type { get; set; }
    public string effectiveDate { get; set; }
    public string effectiveTime { get; set; }
    public int reset { get; set; }
    public bool publishableEvent { get; set; }
    public int position { get; set; }

    /// <summary>
    /// By XmlSerializer convention, when this is false the position element is left out on writing,
    /// and reading a position element sets it to true. XmlIgnore keeps it from becoming an element
    /// itself.
    /// </summary>
    [XmlIgnore]
    public bool positionSpecified { get; set; }

    public IdentType updatedBy { get; set; }
    public AuthorType author { get; set; }
    public string comment { get; set; }
    public string value { get; set; }
    public string version { get; set; }
    public string sourceOrganisationRN { get; set; }
    public StringCodeType code { get; set; }
    /// <summary>
    /// Both this and code hold a coded value, written as separate elements named "code" and "Item".
    /// </summary>
    public StringCodeType Item { get; set; }
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum EventTypeEventType
{
    /// <summary>
    /// The only member, so any other type text fails deserialisation.
    /// </summary>
    HPC
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class AttachmentType : IdentType
{
    public string effectiveDate { get; set; }
    public string effectiveTime { get; set; }
    public IdentType updatedBy { get; set; }
    public AuthorType author { get; set; }
    public string attachmentType { get; set; }
    public string attachmentLabel { get; set; }
    public string attachmentText { get; set; }

    /// <summary>
    /// These capitalised properties map to capitalised element names, unlike the lowercase ones
    /// above.
    /// </summary>
    public string DocumentID { get; set; }
    public string DocumentName { get; set; }
    public string MimeType { get; set; }
    public string Size { get; set; }
    public string TargetDate { get; set; }
    public string TargetTime { get; set; }
    public string DocumentType { get; set; }
}
