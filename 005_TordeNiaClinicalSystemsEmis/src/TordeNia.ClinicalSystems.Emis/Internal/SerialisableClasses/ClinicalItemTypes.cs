/*
 * XML serialisation types in the EMIS MedicalRecord namespace. Most are empty placeholders for
 * clinical items, and most derive from IdentType. The Y/N enums each stand for one flag element.
 * XmlSerializer maps each enum member name to the element text, so these types fix what text is
 * accepted when a record is read.
 */
using System;
using System.Xml.Serialization;

/// <summary>
/// Derives from IdentType and adds nothing, so it serialises as the inherited id, guid and
/// organisationRN elements only. The same holds for the IdentType subclasses below.
/// </summary>
[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class DiaryType : IdentType
{
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class AllergyType : IdentType
{
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class ReferralType : IdentType
{
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class InvestigationType : IdentType
{
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class MedicationType : IdentType
{
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class TestRequestType : IdentType
{
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class ApplicationType : IdentType
{
}

/// <summary>
/// Unlike the types above this has no base type and no members. It reads and writes as an empty
/// element, and XmlSerializer skips any child elements found in it.
/// </summary>
[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class AddressType
{
}

/// <summary>
/// AnonymousType marks a type for an element declared inline in the schema rather than a named
/// schema type.
/// </summary>
[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public class MixtureTypeConstituents
{
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public class LinkTypeLinkType
{
}

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public class EDIOrderTypeOrderCategory
{
}

/// <summary>
/// Serialised as the text "Y" or "N". Any other text fails deserialisation with
/// InvalidOperationException. An unset field defaults to Y, the zero value.
/// </summary>
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum EDIOrderTypeStatus
{
    Y,
    N
}

/// <summary>
/// Each flag gets its own enum with the same two values, because each schema element declares its
/// own anonymous type.
/// </summary>
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum TestRequestHeaderTypeNHS
{
    Y,
    N
}

[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum TestRequestHeaderTypeInnoculationRisk
{
    Y,
    N
}

[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum TestRequestHeaderTypeFasted
{
    Y,
    N
}

[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum TestRequestHeaderTypePregnant
{
    Y,
    N
}

[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum PersonCategoryTypePurpose
{
    Y,
    N
}

[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum PersonTypeScripts
{
    Y,
    N
}

[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum PersonTypeConsulter
{
    Y,
    N
}

[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum PersonTypeDoctor
{
    Y,
    N
}

[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum PersonTypeLocum
{
    Y,
    N
}

[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum PersonTypeRegistrar
{
    Y,
    N
}

[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum PersonTypeChildSurveillance
{
    Y,
    N
}

[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum PersonTypeContraceptive
{
    Y,
    N
}

[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum PersonTypeTwentyFourHour
{
    Y,
    N
}

[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum PersonTypeMinorSurgery
{
    Y,
    N
}

[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
public enum PersonTypeContractualRelationship
{
    Y,
    N
}
