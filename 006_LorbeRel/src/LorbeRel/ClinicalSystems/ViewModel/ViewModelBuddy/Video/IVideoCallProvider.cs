/*
 * Declares a provider that joins a video call given its URL.
 */
namespace TordeNia.Widget.Video
{
    public interface IVideoCallProvider
    {
        void JoinVideoCall(string url);
    }
}
