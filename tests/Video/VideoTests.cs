/*
 * Covers video consultations against the backend. An invite to a known patient and an instant room
 * each get room URLs under the backend's address. The invite then appears as the last message of
 * an in-tray conversation, together with its call's URLs. Inviting an unknown patient raises
 * UpdateDataException with the service's message and error code.
 */
using System.Linq;
using System.Threading.Tasks;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.DataAccess.Video;
using Xunit;

namespace TordeNia.Tests.Video
{
    [Collection(HostsCollection.Name)]
    public class VideoTests
    {
        private readonly HostsFixture _hosts;

        public VideoTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        [Fact]
        public async Task AnInvitedPatientAndAnInstantRoomGetRoomsOnTheBackendsAddress()
        {
            var user = await _hosts.SignInAsync("a.carter", "Riverside-1");
            var video = new VideoRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory);
            var inTray = new InTrayRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory);

            var template = await video.GetVideoInviteTemplateAsync();
            // Only the editable part of the invite template is sent as the message.
            var session = await video.CreateVideoSessionAsync(new CreateVideoSessionRequest { PatientId = 2002, Message = template.Editable });
            var instant = await video.CreateInstantVideoSessionAsync();
            // The test expects the invite for patient 2002 to land in conversation c-3009.
            var conversation = await inTray.GetConversationDetailAsync("c-3009");

            Assert.StartsWith(_hosts.Hosts.Backend.Url + "video/rooms/", session.PractitionerUrl);
            Assert.StartsWith(_hosts.Hosts.Backend.Url + "video/rooms/", instant.GuestUrl);
            // Each session gets its own room, so the invite and the instant room have different
            // guest URLs.
            Assert.NotEqual(session.GuestUrl, instant.GuestUrl);
            Assert.Equal((session.GuestUrl, session.PractitionerUrl), (conversation.VideoCall.GuestUrl, conversation.VideoCall.PractitionerUrl));
            // The stored message is the editable text, a space, the guest URL, a newline and then
            // the non-editable text.
            Assert.Equal($"{template.Editable} {session.GuestUrl}\n{template.NonEditable}", conversation.Messages.Last().MessageText);
        }

        [Fact]
        public async Task AnUnknownPatientIsRefusedWithTheVideoServicesError()
        {
            var user = await _hosts.SignInAsync("a.carter", "Riverside-1");
            var video = new VideoRepository(user, _hosts.EndPoints, _hosts.ClientFactory, _hosts.LoggerFactory);

            var error = await Assert.ThrowsAsync<UpdateDataException>(() => video.CreateVideoSessionAsync(new CreateVideoSessionRequest { PatientId = 9999, Message = "Join us" }));

            // The exception's message and numeric ErrorCode are checked together as one tuple.
            Assert.Equal(("Unable to find a matching patient account or the invitation code is invalid.", 174), (error.Message, error.ErrorCode));
        }
    }
}
