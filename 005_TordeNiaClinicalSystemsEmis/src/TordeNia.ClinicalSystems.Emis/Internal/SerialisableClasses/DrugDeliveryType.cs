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
public class DrugDeliveryType
{
    private float doseQuantityField;

    private bool doseQuantityFieldSpecified;

    private string doseUnitsField;

    private string frequencyField;

    private string frequencyUnitsField;

    private float dailyDoseField;

    private bool dailyDoseFieldSpecified;

    private string dailyDoseUnitsField;

    public float DoseQuantity
    {
        get { return doseQuantityField; }
        set { doseQuantityField = value; }
    }

    [XmlIgnore]
    public bool DoseQuantitySpecified
    {
        get { return doseQuantityFieldSpecified; }
        set { doseQuantityFieldSpecified = value; }
    }

    public string DoseUnits
    {
        get { return doseUnitsField; }
        set { doseUnitsField = value; }
    }

    [XmlElement(DataType = "integer")]
    public string Frequency
    {
        get { return frequencyField; }
        set { frequencyField = value; }
    }

    public string FrequencyUnits
    {
        get { return frequencyUnitsField; }
        set { frequencyUnitsField = value; }
    }

    public float DailyDose
    {
        get { return dailyDoseField; }
        set { dailyDoseField = value; }
    }

    [XmlIgnore]
    public bool DailyDoseSpecified
    {
        get { return dailyDoseFieldSpecified; }
        set { dailyDoseFieldSpecified = value; }
    }

    public string DailyDoseUnits
    {
        get { return dailyDoseUnitsField; }
        set { dailyDoseUnitsField = value; }
    }
}
