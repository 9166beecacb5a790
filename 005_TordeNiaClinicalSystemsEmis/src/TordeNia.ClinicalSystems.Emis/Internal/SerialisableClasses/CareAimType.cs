using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[Serializable]
[GeneratedCode("xsd", "4.8.3928.0")]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
[DebuggerStepThrough]
public class CareAimType
{
    private IdentType pKIdField;

    private string goalField;

    private DateTime targetDateField;

    private bool targetDateFieldSpecified;

    private string expectedValueField;

    private string actualValueField;

    public IdentType PKId
    {
        get { return pKIdField; }
        set { pKIdField = value; }
    }

    public string Goal
    {
        get { return goalField; }
        set { goalField = value; }
    }

    public DateTime TargetDate
    {
        get { return targetDateField; }
        set { targetDateField = value; }
    }

    [XmlIgnore]
    public bool TargetDateSpecified
    {
        get { return targetDateFieldSpecified; }
        set { targetDateFieldSpecified = value; }
    }

    public string ExpectedValue
    {
        get { return expectedValueField; }
        set { expectedValueField = value; }
    }

    public string ActualValue
    {
        get { return actualValueField; }
        set { actualValueField = value; }
    }
}
