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
public class MedicationLinkType
{
    private string gUIDField;

    private string preparationIDField;

    private string systemDateField;

    public string GUID
    {
        get { return gUIDField; }
        set { gUIDField = value; }
    }

    [XmlElement(DataType = "integer")]
    public string PreparationID
    {
        get { return preparationIDField; }
        set { preparationIDField = value; }
    }

    public string SystemDate
    {
        get { return systemDateField; }
        set { systemDateField = value; }
    }
}
