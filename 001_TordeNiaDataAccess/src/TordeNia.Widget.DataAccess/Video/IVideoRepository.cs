/*
 * Declares creating video sessions from a request, creating instant sessions with no arguments,
 * and fetching the video invite template.
 */
using TordeNia.DataAccess.Video;
using System.Threading.Tasks;

namespace TordeNia.Widget.DataAccess.Video
{
    public interface IVideoRepository
    {
        Task<CreateVideoSessionReponse> CreateVideoSessionAsync(CreateVideoSessionRequest request);
        Task<GetVideoInviteTemplateResponse> GetVideoInviteTemplateAsync();
        Task<CreateInstantVideoSessionReponse> CreateInstantVideoSessionAsync();
    }
}
