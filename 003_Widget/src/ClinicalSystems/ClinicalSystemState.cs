/*
 * Holds short texts for a clinical system's states and puts a system's name in front of one, with
 * a space between. Each of the four factory methods returns the same join of its two arguments, so
 * which one is called does not change the text.
 */
namespace TordeNia.Widget.ClinicalSystems
{
    /// <summary>
    /// What a clinical system's state means to the user.
    /// </summary>
    public static class ClinicalSystemState
    {
        public static string CreateCachedDataMessage() => "is showing patient details saved earlier";
        public static string CreateErrorMessage() => "reported an error";
        public static string CreateSystemUnavailableMessage() => "is not available";
        public static string CreateSystemUnavailableExceptionMessage() => "could not reach its database";
    }

    /// <summary>
    /// Puts the clinical system's name to its state.
    /// </summary>
    public static class ClinicalSystemExceptionFactory
    {
        public static string CreateCachedDataMessage(string systemName, string state) => Create(systemName, state);
        public static string CreateErrorMessage(string systemName, string state) => Create(systemName, state);
        public static string CreateSystemUnavailableMessage(string systemName, string state) => Create(systemName, state);
        public static string CreateSystemUnavailableExceptionMessage(string systemName, string state) => Create(systemName, state);

        /// <summary>
        /// Example: "Demo" and "is not available" give "Demo is not available".
        /// </summary>
        static string Create(string systemName, string state) => $"{systemName} {state}";
    }
}
