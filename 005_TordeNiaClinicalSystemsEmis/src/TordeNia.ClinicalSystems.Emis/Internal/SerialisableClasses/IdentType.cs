/*
 * The base identifier type that most record types extend, plus the code and author types they
 * share. Code values are written as element text, with scheme and display data as attributes.
 */
using System;
using System.Xml.Serialization;

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class IdentType
{
    public string id { get; set; }
    public string guid { get; set; }
    public string organisationRN { get; set; }
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class IntegerCodeType
{
    /// <summary>
    /// XmlText makes value the element's own text content, not a child element.
    /// </summary>
    [XmlText]
    public string value { get; set; }
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class StringCodeType
{
    /// <summary>
    /// The scheme is written as an attribute, here CTV2 or CTV3. With the attributes below and
    /// value as text, one element carries the whole coded entry.
    /// </summary>
    [XmlAttribute]
    public StringCodeTypeScheme scheme { get; set; }

    [XmlAttribute]
    public string displayTerm { get; set; }

    /// <summary>
    /// A bool without a Specified companion is always written, so false appears explicitly.
    /// </summary>
    [XmlAttribute]
    public bool partialReadCodeSelected { get; set; }

    [XmlText]
    public string value { get; set; }
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public enum StringCodeTypeScheme
{
    CTV2,
    CTV3
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class AuthorType
{
    public IdentType AuthorUserInRoleRN { get; set; }
    public string date { get; set; }
}
