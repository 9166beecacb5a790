using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[GeneratedCode("xsd", "4.8.3928.0")]
public class QualifierType
{
    private IntegerCodeType qualifierItemIDField;

    private IntegerCodeType groupField;

    public IntegerCodeType QualifierItemID
    {
        get { return qualifierItemIDField; }
        set { qualifierItemIDField = value; }
    }

    public IntegerCodeType Group
    {
        get { return groupField; }
        set { groupField = value; }
    }
}
