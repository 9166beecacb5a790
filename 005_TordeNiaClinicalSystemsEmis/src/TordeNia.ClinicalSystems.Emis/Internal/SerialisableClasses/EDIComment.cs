using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[Serializable]
[DesignerCategory("code")]
[GeneratedCode("xsd", "4.8.3928.0")]
[DebuggerStepThrough]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class EDIComment
{
    private string fTXField;

    public string FTX
    {
        get { return fTXField; }
        set { fTXField = value; }
    }
}
