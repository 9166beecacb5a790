namespace TordeNia.ClinicalSystems.Tpp
{
    public interface ISystmOneSettings
    {
        #region Interface properties

        /// <summary>
        /// Implementers must support both reading and assigning the device identifier.
        /// </summary>
        string DeviceId { get; set; }

        #endregion Interface properties
    }
}
