namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// The numbers a message gives the patient when the surgery is closed.
    /// </summary>
    public static class ContactNumbers
    {
        public const string NHS111Number = "111";
        public const string OutOfHoursNumber = "111";
    }
}
