namespace TordeNia.Widget.Common.Messages
{
    /// <summary>
    /// Texts of the message dialogs.
    /// </summary>
    public static class DialogMessages
    {
        public const string TheReportHasBeenSent = "The report has been sent.";

        public const string TheReportCouldNotBeSent = "Sorry, the report could not be sent.";
    }
}
