namespace TordeNia.Widget.Logon
{
    /// <summary>
    /// Whether the log-in window takes input: zero while it is held disabled.
    /// </summary>
    public static class UIEnabler
    {
        public static int Enabled { get; set; } = 1;
    }
}
