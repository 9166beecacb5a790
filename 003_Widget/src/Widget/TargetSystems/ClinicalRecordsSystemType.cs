namespace TordeNia.Widget.TargetSystems
{
    /// <summary>
    /// The clinical records systems the toolbar works with; the values are those of <c>ClinicalSystemType</c>.
    /// </summary>
    public enum ClinicalRecordsSystemType
    {
        None = 0,
        Emis = 1,
        SystmOne = 2,
        Demo = 4,
        Illusion = 8,
    }
}
