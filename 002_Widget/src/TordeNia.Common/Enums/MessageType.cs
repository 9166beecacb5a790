/*
 * Two message kinds by recipient; zero matches no defined member.
 */
namespace TordeNia.Common.Enums
{
    public enum MessageType
    {
        ClinicianToPatient = 1,
        ClinicianToClinician = 2
    }
}
