namespace TordeNia.Widget
{
    public static class AppConstants
    {
        public const int UnobfuscatedCharterLength = 3;

        public const string ApplicationName = "talnoVik";

        public const bool DiagnosticsPageEnabled = true;
    }
}
