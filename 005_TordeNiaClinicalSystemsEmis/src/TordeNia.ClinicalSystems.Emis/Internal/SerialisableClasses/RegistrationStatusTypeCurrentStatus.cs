using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord", AnonymousType = true)]
[DesignerCategory("code")]
[DebuggerStepThrough]
[GeneratedCode("xsd", "4.8.3928.0")]
public class RegistrationStatusTypeCurrentStatus : StatusType
{
    private string practiceRegisteredField;

    private string hARegisteredField;

    [XmlElement(DataType = "integer")]
    public string PracticeRegistered
    {
        get { return practiceRegisteredField; }
        set { practiceRegisteredField = value; }
    }

    [XmlElement(DataType = "integer")]
    public string HARegistered
    {
        get { return hARegisteredField; }
        set { hARegisteredField = value; }
    }
}
