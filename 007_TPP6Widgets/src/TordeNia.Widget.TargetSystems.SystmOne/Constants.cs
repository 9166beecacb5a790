namespace TordeNia.Widget.TargetSystems.SystmOne
{
    /// <summary>
    /// SystmOne's client integration service
    /// </summary>
    public static class Constants
    {
        /// <summary>The port the service listens on unless the practice names another</summary>
        public const int SERVER_PORT = 40700;

        /// <summary>Ends each request sent to the service</summary>
        public const string SYSTEM_ONE_END_OF_TRANSACTION_STRING = "\r\n";
    }
}
