namespace TordeNia.Widget.TargetSystems.SystmOne.Response
{
    /// <summary>
    /// Base of all responses, holding the error details
    /// </summary>
    public abstract class Response
    {
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Declared as a string, so the element text is not parsed into a flag.
        /// </summary>
        public string PermanentError { get; set; }
    }
}
