/*
 * Patient contact channels numbered from one; the last combines email with SMS.
 */
namespace TordeNia.Common.Enums
{
    public enum PatientContactChannel
    {
        SMS = 1,
        NHSApp = 2,
        Email = 3,
        Email_and_SMS = 4
    }
}
