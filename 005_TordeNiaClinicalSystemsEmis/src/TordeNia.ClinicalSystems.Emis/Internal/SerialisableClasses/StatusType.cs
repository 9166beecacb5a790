using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
[GeneratedCode("xsd", "4.8.3928.0")]
[DebuggerStepThrough]
[DesignerCategory("code")]
public class StatusType : IdentType
{
    private IntegerCodeType codeField;

    private string statusDateField;

    private IntegerCodeType patientTypeField;

    public IntegerCodeType Code
    {
        get { return codeField; }
        set { codeField = value; }
    }

    public string StatusDate
    {
        get { return statusDateField; }
        set { statusDateField = value; }
    }

    public IntegerCodeType PatientType
    {
        get { return patientTypeField; }
        set { patientTypeField = value; }
    }
}
