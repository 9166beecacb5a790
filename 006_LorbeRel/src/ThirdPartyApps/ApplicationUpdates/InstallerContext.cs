/*
 * Holds the two installer context strings, "user" and "machine", as constants.
 */
namespace lorbeRel.ApplicationUpdates
{
    public static class InstallerContext
    {
        public const string User = "user";
        public const string Machine = "machine";
    }
}
