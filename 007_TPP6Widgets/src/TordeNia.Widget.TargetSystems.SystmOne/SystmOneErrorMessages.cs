namespace TordeNia.Widget.TargetSystems.SystmOne
{
    /// <summary>
    /// Class definition for the error messages
    /// </summary>

    public class SystmOneErrorMessages
    {
        /// <summary>
        /// Requesting an account to an unknown user
        /// </summary>
        public static readonly string OpenRecord = "Error 4, Open non-existent patient record";

        /// <summary>
        /// Holds no instance state; the message is read from the static OpenRecord field.
        /// </summary>
        public SystmOneErrorMessages() { }
    }
}
