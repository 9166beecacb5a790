public partial class ConsultationType
{
    /// <summary>
    /// None of these properties has attributes, so each maps to an element with the property's
    /// exact name, case included, such as "Id" or "typeId".
    /// </summary>
    public IdentType Id { get; set; }
    public string date { get; set; }
    public int typeId { get; set; }
    public bool custodianIndicator { get; set; }
    public string createdByOrganisationSummaryRef { get; set; }
    public IdentType ownerOrganisationRN { get; set; }
    public IdentType ownerLocationRN { get; set; }
    public AuthorType author { get; set; }
}

public partial class ElementListTypeConsultationElement
{
    public string createdByOrganisationSummaryRef { get; set; }
    /// <summary>
    /// Also a plain element named "invalid" with text true or false.
    /// </summary>
    public bool invalid { get; set; }
    public IntegerCodeType SequenceNumber { get; set; }
}
