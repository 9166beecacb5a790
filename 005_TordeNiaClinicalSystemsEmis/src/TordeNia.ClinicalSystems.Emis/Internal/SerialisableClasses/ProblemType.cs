using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[Serializable]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
[GeneratedCode("xsd", "4.8.3928.0")]
[DebuggerStepThrough]
public class ProblemType
{
    private sbyte problemStatusField;

    private bool problemStatusFieldSpecified;

    private sbyte groupingStatusField;

    private bool groupingStatusFieldSpecified;

    private string endDateField;

    private sbyte endDatePartField;

    private bool endDatePartFieldSpecified;

    private sbyte problemType1Field;

    private bool problemType1FieldSpecified;

    private sbyte significanceField;

    private bool significanceFieldSpecified;

    private string expectedDurationField;

    private IdentType parentProblemField;

    private sbyte ownerField;

    private bool ownerFieldSpecified;

    private CareAimType[] careAimListField;

    private CarePlanType[] carePlanListField;

    public sbyte ProblemStatus
    {
        get { return problemStatusField; }
        set { problemStatusField = value; }
    }

    [XmlIgnore]
    public bool ProblemStatusSpecified
    {
        get { return problemStatusFieldSpecified; }
        set { problemStatusFieldSpecified = value; }
    }

    public sbyte GroupingStatus
    {
        get { return groupingStatusField; }
        set { groupingStatusField = value; }
    }

    [XmlIgnore]
    public bool GroupingStatusSpecified
    {
        get { return groupingStatusFieldSpecified; }
        set { groupingStatusFieldSpecified = value; }
    }

    public string EndDate
    {
        get { return endDateField; }
        set { endDateField = value; }
    }

    public sbyte EndDatePart
    {
        get { return endDatePartField; }
        set { endDatePartField = value; }
    }

    [XmlIgnore]
    public bool EndDatePartSpecified
    {
        get { return endDatePartFieldSpecified; }
        set { endDatePartFieldSpecified = value; }
    }

    [XmlElement("ProblemType")]
    public sbyte ProblemType1
    {
        get { return problemType1Field; }
        set { problemType1Field = value; }
    }

    [XmlIgnore]
    public bool ProblemType1Specified
    {
        get { return problemType1FieldSpecified; }
        set { problemType1FieldSpecified = value; }
    }

    public sbyte Significance
    {
        get { return significanceField; }
        set { significanceField = value; }
    }

    [XmlIgnore]
    public bool SignificanceSpecified
    {
        get { return significanceFieldSpecified; }
        set { significanceFieldSpecified = value; }
    }

    [XmlElement(DataType = "integer")]
    public string ExpectedDuration
    {
        get { return expectedDurationField; }
        set { expectedDurationField = value; }
    }

    public IdentType ParentProblem
    {
        get { return parentProblemField; }
        set { parentProblemField = value; }
    }

    public sbyte Owner
    {
        get { return ownerField; }
        set { ownerField = value; }
    }

    [XmlIgnore]
    public bool OwnerSpecified
    {
        get { return ownerFieldSpecified; }
        set { ownerFieldSpecified = value; }
    }

    [XmlArrayItem("CareAim", IsNullable = false)]
    public CareAimType[] CareAimList
    {
        get { return careAimListField; }
        set { careAimListField = value; }
    }

    [XmlArrayItem("CarePlan", IsNullable = false)]
    public CarePlanType[] CarePlanList
    {
        get { return carePlanListField; }
        set { carePlanListField = value; }
    }
}
