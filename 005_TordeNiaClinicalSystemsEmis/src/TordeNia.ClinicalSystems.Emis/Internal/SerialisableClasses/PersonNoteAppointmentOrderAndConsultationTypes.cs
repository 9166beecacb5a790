using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[Serializable]
[DebuggerStepThrough]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
[DesignerCategory("code")]
[GeneratedCode("xsd", "4.8.3928.0")]
public class RoleType : IdentType
{
    public ApplicationType Application { get; set; }
    public IdentType Team { get; set; }
    public IdentType Location { get; set; }
}

[Serializable]
[DebuggerStepThrough]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
[DesignerCategory("code")]
[GeneratedCode("xsd", "4.8.3928.0")]
public class PersonCategoryType : IdentType
{
    public string Mnemonic { get; set; }
    public string Description { get; set; }

    [XmlAttribute]
    public PersonCategoryTypePurpose Purpose { get; set; }

    [XmlIgnore]
    public bool PurposeSpecified { get; set; }
}

[Serializable]
[DebuggerStepThrough]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
[DesignerCategory("code")]
[GeneratedCode("xsd", "4.8.3928.0")]
public partial class PersonType : IdentType
{
    public string Mnemonic { get; set; }

    [XmlElement(DataType = "integer")]
    public string PCSUser { get; set; }

    public string ActiveEMISUser { get; set; }
    public string Title { get; set; }
    public string FirstNames { get; set; }
    public string LastName { get; set; }
    public PersonCategoryType Category { get; set; }
    public string NationalCode { get; set; }
    public string PrescriptionCode { get; set; }

    [XmlElement(DataType = "integer")]
    public string GmcCode { get; set; }

    public string UKCCCode { get; set; }
    public PersonTypeScripts Scripts { get; set; }

    [XmlIgnore]
    public bool ScriptsSpecified { get; set; }

    public PersonTypeConsulter Consulter { get; set; }

    [XmlIgnore]
    public bool ConsulterSpecified { get; set; }

    public string ContractStart { get; set; }
    public string ContractEnd { get; set; }
    public PersonTypeDoctor Doctor { get; set; }

    [XmlIgnore]
    public bool DoctorSpecified { get; set; }

    public PersonTypeLocum Locum { get; set; }

    [XmlIgnore]
    public bool LocumSpecified { get; set; }

    public PersonTypeRegistrar Registrar { get; set; }

    [XmlIgnore]
    public bool RegistrarSpecified { get; set; }

    public string Maternity { get; set; }
    public PersonTypeChildSurveillance ChildSurveillance { get; set; }

    [XmlIgnore]
    public bool ChildSurveillanceSpecified { get; set; }

    public PersonTypeContraceptive Contraceptive { get; set; }

    [XmlIgnore]
    public bool ContraceptiveSpecified { get; set; }

    public PersonTypeTwentyFourHour TwentyFourHour { get; set; }

    [XmlIgnore]
    public bool TwentyFourHourSpecified { get; set; }

    public PersonTypeMinorSurgery MinorSurgery { get; set; }

    [XmlIgnore]
    public bool MinorSurgerySpecified { get; set; }

    public IdentType ResonsibleHA { get; set; }
    public IdentType Trainer { get; set; }
    public PersonTypeContractualRelationship ContractualRelationship { get; set; }

    [XmlIgnore]
    public bool ContractualRelationshipSpecified { get; set; }

    public AddressType Address { get; set; }
    public string Telephone1 { get; set; }
    public string Telephone2 { get; set; }
    public string Fax { get; set; }
    public string Email { get; set; }
    public RoleType Role { get; set; }

    [XmlAttribute]
    public string Security1 { get; set; }

    [XmlAttribute]
    public string Security2 { get; set; }
}

[Serializable]
[DebuggerStepThrough]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
[DesignerCategory("code")]
[GeneratedCode("xsd", "4.8.3928.0")]
public class NoteType : IdentType
{
    public string AssignedDate { get; set; }
    public string Time { get; set; }

    [XmlElement(DataType = "integer")]
    public string Urgency { get; set; }

    public IdentType OwnerID { get; set; }
    public IdentType AuthorID { get; set; }
    public string ActionBefore { get; set; }
    public string NoteCode { get; set; }
    public string Status { get; set; }
    public string NoteText { get; set; }
    public string DataType { get; set; }
    public string ReportID { get; set; }
}

[Serializable]
[DebuggerStepThrough]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
[DesignerCategory("code")]
[GeneratedCode("xsd", "4.8.3928.0")]
public class AppointmentType : IdentType
{
    public IdentType SessionHolder { get; set; }
    public IdentType LocationID { get; set; }
    public string AssignedDate { get; set; }
    public string Time { get; set; }
    public AppointmentTypeSite Site { get; set; }

    [XmlElement(DataType = "integer")]
    public string SessionID { get; set; }

    public string Reason { get; set; }
    public float Duration { get; set; }

    [XmlIgnore]
    public bool DurationSpecified { get; set; }

    public string RUB { get; set; }
}

[Serializable]
[DebuggerStepThrough]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
[DesignerCategory("code")]
[GeneratedCode("xsd", "4.8.3928.0")]
public class AppointmentTypeSite
{
    [XmlElement(DataType = "integer")]
    public string ID { get; set; }

    public string Name { get; set; }
}

[Serializable]
[DebuggerStepThrough]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
[DesignerCategory("code")]
[GeneratedCode("xsd", "4.8.3928.0")]
public class EDIOrderType : IdentType
{
    public IdentType HeaderID { get; set; }
    public IdentType Provider { get; set; }
    public EDIOrderTypeFormDestination FormDestination { get; set; }
    public EDIOrderTypeOrderCategory OrderCategory { get; set; }
    public EDIOrderTypeStatus Status { get; set; }

    [XmlIgnore]
    public bool StatusSpecified { get; set; }

    public string LastStatusDate { get; set; }

    [XmlArrayItem("TestRequest", IsNullable = false)]
    public TestRequestType[] TestRequestList { get; set; }
}

[Serializable]
[DebuggerStepThrough]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
[DesignerCategory("code")]
[GeneratedCode("xsd", "4.8.3928.0")]
public class EDIOrderTypeFormDestination : IdentType
{
    public string Description { get; set; }
}

[Serializable]
[DebuggerStepThrough]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
[DesignerCategory("code")]
[GeneratedCode("xsd", "4.8.3928.0")]
public class TestRequestHeaderType : IdentType
{
    public IdentType Requestor { get; set; }
    public IdentType ConsultationID { get; set; }
    public string DateCreated { get; set; }
    public string DateForTest { get; set; }
    public string DateLastXRay { get; set; }
    public object Status { get; set; }
    public string LastStatusDate { get; set; }
    public string CopyTo { get; set; }
    public TestRequestHeaderTypeNHS NHS { get; set; }

    [XmlIgnore]
    public bool NHSSpecified { get; set; }

    [XmlElement(DataType = "integer")]
    public string Priority { get; set; }

    public TestRequestHeaderTypeInnoculationRisk InnoculationRisk { get; set; }

    [XmlIgnore]
    public bool InnoculationRiskSpecified { get; set; }

    public TestRequestHeaderTypeFasted Fasted { get; set; }

    [XmlIgnore]
    public bool FastedSpecified { get; set; }

    public string LastMenstualPeriod { get; set; }
    public string ClinicalInformation { get; set; }
    public TestRequestHeaderTypePregnant Pregnant { get; set; }

    [XmlIgnore]
    public bool PregnantSpecified { get; set; }

    [XmlArrayItem("EDIOrder", IsNullable = false)]
    public EDIOrderType[] EDIOrderList { get; set; }
}

[Serializable]
[DebuggerStepThrough]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
[DesignerCategory("code")]
[GeneratedCode("xsd", "4.8.3928.0")]
public partial class ConsultationType : IdentType
{
    public string AssignedDate { get; set; }
    public short DatePart { get; set; }

    [XmlIgnore]
    public bool DatePartSpecified { get; set; }

    public IdentType UserID { get; set; }
    public string ExternalConsultant { get; set; }
    public IdentType LocationID { get; set; }
    public IdentType LocationTypeID { get; set; }
    public IdentType AccompanyingHCPID { get; set; }

    [XmlElement("ConsultationType")]
    public sbyte ConsultationType1 { get; set; }

    [XmlIgnore]
    public bool ConsultationType1Specified { get; set; }

    [XmlElement(DataType = "integer")]
    public string Duration { get; set; }

    [XmlElement(DataType = "integer")]
    public string TravelTime { get; set; }

    [XmlElement(DataType = "integer")]
    public string AppointmentSlotID { get; set; }

    [XmlElement(DataType = "integer")]
    public string DataSource { get; set; }

    [XmlElement(DataType = "integer")]
    public string PolicyID { get; set; }

    public AuthorType OriginalAuthor { get; set; }

    [XmlArrayItem("ConsultationElement", IsNullable = false)]
    public ElementListTypeConsultationElement[] ElementList { get; set; }
}

[Serializable]
[DebuggerStepThrough]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
[DesignerCategory("code")]
[GeneratedCode("xsd", "4.8.3928.0")]
public partial class ElementListTypeConsultationElement : IdentType
{
    public short DisplayOrder { get; set; }

    [XmlIgnore]
    public bool DisplayOrderSpecified { get; set; }

    public sbyte ProblemSection { get; set; }

    [XmlIgnore]
    public bool ProblemSectionSpecified { get; set; }

    public IntegerCodeType Header { get; set; }

    [XmlElement("Event", typeof(EventType))]
    [XmlElement("Diary", typeof(DiaryType))]
    [XmlElement("Attachment", typeof(AttachmentType))]
    [XmlElement("Allergy", typeof(AllergyType))]
    [XmlElement("Referral", typeof(ReferralType))]
    [XmlElement("TestRequest", typeof(TestRequestHeaderType))]
    [XmlElement("Investigation", typeof(InvestigationType))]
    [XmlElement("Medication", typeof(MedicationType))]
    public IdentType Item { get; set; }
}
