using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[Serializable]
[DebuggerStepThrough]
[GeneratedCode("xsd", "4.8.3928.0")]
[DesignerCategory("code")]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
public class LinkType
{
    private IdentType targetField;

    private LinkTypeLinkType linkType1Field;

    public IdentType Target
    {
        get { return targetField; }
        set { targetField = value; }
    }

    [XmlElement("LinkType")]
    public LinkTypeLinkType LinkType1
    {
        get { return linkType1Field; }
        set { linkType1Field = value; }
    }
}
