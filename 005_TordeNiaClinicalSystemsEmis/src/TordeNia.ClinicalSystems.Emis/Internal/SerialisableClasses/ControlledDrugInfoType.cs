using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[Serializable]
[XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
[DebuggerStepThrough]
[GeneratedCode("xsd", "4.8.3928.0")]
[DesignerCategory("code")]
public class ControlledDrugInfoType
{
    private string dduBatchField;

    private string dduPrintedField;

    private string dduCollectField;

    private string dduNextDateField;

    private string dduReduceByField;

    private string dduAfterField;

    private string dduUntilField;

    private string dduNextDoseField;

    private string dduOffsetField;

    private string dduClWorkerField;

    private string dduPickUpField;

    private string dduDoseAbbrevField;

    public string DduBatch
    {
        get { return dduBatchField; }
        set { dduBatchField = value; }
    }

    public string DduPrinted
    {
        get { return dduPrintedField; }
        set { dduPrintedField = value; }
    }

    public string DduCollect
    {
        get { return dduCollectField; }
        set { dduCollectField = value; }
    }

    public string DduNextDate
    {
        get { return dduNextDateField; }
        set { dduNextDateField = value; }
    }

    public string DduReduceBy
    {
        get { return dduReduceByField; }
        set { dduReduceByField = value; }
    }

    public string DduAfter
    {
        get { return dduAfterField; }
        set { dduAfterField = value; }
    }

    public string DduUntil
    {
        get { return dduUntilField; }
        set { dduUntilField = value; }
    }

    public string DduNextDose
    {
        get { return dduNextDoseField; }
        set { dduNextDoseField = value; }
    }

    public string DduOffset
    {
        get { return dduOffsetField; }
        set { dduOffsetField = value; }
    }

    public string DduClWorker
    {
        get { return dduClWorkerField; }
        set { dduClWorkerField = value; }
    }

    public string DduPickUp
    {
        get { return dduPickUpField; }
        set { dduPickUpField = value; }
    }

    public string DduDoseAbbrev
    {
        get { return dduDoseAbbrevField; }
        set { dduDoseAbbrevField = value; }
    }
}
