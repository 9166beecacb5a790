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
public class MixtureType
{
    private IdentType localMixtureField;

    private string mixtureNameField;

    private MixtureTypeConstituents[] constituentsField;

    public IdentType LocalMixture
    {
        get { return localMixtureField; }
        set { localMixtureField = value; }
    }

    public string MixtureName
    {
        get { return mixtureNameField; }
        set { mixtureNameField = value; }
    }

    [XmlElement("Constituents")]
    public MixtureTypeConstituents[] Constituents
    {
        get { return constituentsField; }
        set { constituentsField = value; }
    }
}
