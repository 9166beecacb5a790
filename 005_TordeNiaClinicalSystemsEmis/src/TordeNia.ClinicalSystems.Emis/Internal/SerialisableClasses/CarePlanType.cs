using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[Serializable]
[DebuggerStepThrough]
[GeneratedCode("xsd", "4.8.3928.0")]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
[DesignerCategory("code")]
public class CarePlanType
{
    private IdentType pKIdField;

    private string displayTermField;

    private StringCodeType termIdField;

    private string notesField;

    private IdentType templateIdField;

    private IdentType interventionCategoryIdField;

    private StringCodeType interventionTargetTermIdField;

    public IdentType PKId
    {
        get { return pKIdField; }
        set { pKIdField = value; }
    }

    public string DisplayTerm
    {
        get { return displayTermField; }
        set { displayTermField = value; }
    }

    public StringCodeType TermId
    {
        get { return termIdField; }
        set { termIdField = value; }
    }

    public string Notes
    {
        get { return notesField; }
        set { notesField = value; }
    }

    public IdentType TemplateId
    {
        get { return templateIdField; }
        set { templateIdField = value; }
    }

    public IdentType InterventionCategoryId
    {
        get { return interventionCategoryIdField; }
        set { interventionCategoryIdField = value; }
    }

    public StringCodeType InterventionTargetTermId
    {
        get { return interventionTargetTermIdField; }
        set { interventionTargetTermIdField = value; }
    }
}
