/*
 * A video session's two links, one for the practitioner and one for the guest.
 */
namespace TordeNia.DataAccess.Video
{
    public interface IVideoSession
    {
      string PractitionerUrl { get; }
      string GuestUrl { get; }
    }
}
