namespace TordeNia.Widget.Common.Messages
{
    /// <summary>
    /// Texts of the error report window.
    /// </summary>
    public static class IniMessages
    {
        public const string ERROR_NUMBER_PREAMBLE = "Error number";

        public const string ERROR_NUMBER_TAIL = "- please quote it if you contact support.";

        public const string ERROR_REDMINE_SENDING_MESSAGE = "Error report";
    }
}
