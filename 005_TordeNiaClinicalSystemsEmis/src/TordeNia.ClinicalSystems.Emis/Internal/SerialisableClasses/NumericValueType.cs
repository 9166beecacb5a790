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
public class NumericValueType
{
    private string operatorField;

    private double valueField;

    private bool valueFieldSpecified;

    private string unitsField;

    private string minRangeOperatorField;

    private string maximumRangeOperatorField;

    private double numericMinimumField;

    private bool numericMinimumFieldSpecified;

    private double numericMaximumField;

    private bool numericMaximumFieldSpecified;

    public string Operator
    {
        get { return operatorField; }
        set { operatorField = value; }
    }

    public double Value
    {
        get { return valueField; }
        set { valueField = value; }
    }

    [XmlIgnore]
    public bool ValueSpecified
    {
        get { return valueFieldSpecified; }
        set { valueFieldSpecified = value; }
    }

    public string Units
    {
        get { return unitsField; }
        set { unitsField = value; }
    }

    public string MinRangeOperator
    {
        get { return minRangeOperatorField; }
        set { minRangeOperatorField = value; }
    }

    public string MaximumRangeOperator
    {
        get { return maximumRangeOperatorField; }
        set { maximumRangeOperatorField = value; }
    }

    public double NumericMinimum
    {
        get { return numericMinimumField; }
        set { numericMinimumField = value; }
    }

    [XmlIgnore]
    public bool NumericMinimumSpecified
    {
        get { return numericMinimumFieldSpecified; }
        set { numericMinimumFieldSpecified = value; }
    }

    public double NumericMaximum
    {
        get { return numericMaximumField; }
        set { numericMaximumField = value; }
    }

    [XmlIgnore]
    public bool NumericMaximumSpecified
    {
        get { return numericMaximumFieldSpecified; }
        set { numericMaximumFieldSpecified = value; }
    }
}
