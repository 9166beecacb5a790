/*
 * Defines the shape of a whole EMIS medical record document and the registration data read from
 * it. XmlRoot makes MedicalRecordType the document element "MedicalRecord". Arrays with XmlElement
 * map to repeated child elements with no wrapper.
 */
using System;
using System.Xml.Serialization;

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
[XmlRoot("MedicalRecord", Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class MedicalRecordType
{
    public AuthorType author { get; set; }

    public RegistrationType Registration { get; set; }

    /// <summary>
    /// Each Person element sits directly under MedicalRecord. Location and TypeOfLocation below
    /// work the same way.
    /// </summary>
    [XmlElement("Person")]
    public PersonType[] Person { get; set; }

    [XmlElement("Location")]
    public LocationType[] Location { get; set; }

    [XmlElement("TypeOfLocation")]
    public TypeOfLocationType[] TypeOfLocation { get; set; }

    /// <summary>
    /// Consultation elements fill Item; Attachment elements fill Items.
    /// </summary>
    [XmlElement("Consultation")]
    public ConsultationType[] Item { get; set; }

    /// <summary>
    /// Starts as an empty array rather than null on construction.
    /// </summary>
    [XmlElement("Attachment")]
    public AttachmentType[] Items { get; set; } = new AttachmentType[0];
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class RegistrationType
{
    /// <summary>
    /// Registration fields map one to one onto the widget's patient details.
    /// </summary>
    public string Title { get; set; }
    public string FirstNames { get; set; }
    public string FamilyName { get; set; }
    public string DateOfBirth { get; set; }
    public string Sex { get; set; }
    public string NhsNumber { get; set; }
    public string Mobile { get; set; }
    public string Email { get; set; }
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class LocationType : IdentType
{
    /// <summary>
    /// Refers to a TypeOfLocation by its identifier rather than nesting it.
    /// </summary>
    public IdentType typeOfLocation { get; set; }
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class TypeOfLocationType : IdentType
{
}
