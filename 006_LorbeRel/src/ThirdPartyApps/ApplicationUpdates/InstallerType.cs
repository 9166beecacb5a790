/*
 * Holds the installer type strings "msi" and "msp" as constants.
 */
namespace lorbeRel.ApplicationUpdates
{
    public static class InstallerType
    {
        public const string Msi = "msi";

        public const string Msp = "msp";
    }
}
