namespace TordeNia.DataAccess.GreetingsAndSignatures
{
    /// <summary>
    /// The greeting or signature as the backend holds it after an add or an update.
    /// </summary>
    public class UpdateSignatureOrGreetingResultData : GreetingAndSignatureItem
    {
    }
}
