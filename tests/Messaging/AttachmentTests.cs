/*
 * Checks the attachment repository's downloads into a cache folder. It covers the path built from
 * the attachment id and file name, two same-named attachments of different messages kept apart,
 * and refusal of an expired attachment or of a name that would leave the folder. xUnit makes a new
 * class instance for each test, so each test gets its own CacheFolder.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.DataAccess.Messaging;
using TordeNia.Widget.ViewModels.InTray;
using Xunit;

namespace TordeNia.Tests.Messaging
{
    [Collection(HostsCollection.Name)]
    public class AttachmentTests
    {
        private readonly HostsFixture _hosts;
        /// <summary>
        /// Assertions read files back through this same CacheFolder, so its AttachmentCacheFolder
        /// is where downloads must land.
        /// </summary>
        private readonly CacheFolder _cache = new CacheFolder();

        public AttachmentTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        private async Task<AttachmentRepository> SignInAsync()
        {
            var user = await _hosts.SignInAsync("a.carter", "Riverside-1");
            return new AttachmentRepository(_hosts.EndPoints, user, _cache, _hosts.ClientFactory, _hosts.LoggerFactory);
        }

        [Fact]
        public async Task AnAttachmentIsDownloadedToAFileInTheCacheFolder()
        {
            var attachments = await SignInAsync();

            var path = await attachments.GetAttachmentPathAsync(new GetMessageAttachmentRequest("bp-readings.txt", "a-3002-1", "m-3002-2", "2002"));

            // The attachment id becomes a subfolder, giving a-3002-1/bp-readings.txt under the
            // cache folder, so files of the same name from different attachments cannot overwrite
            // each other.
            Assert.Equal(Path.Combine(_cache.AttachmentCacheFolder, "a-3002-1", "bp-readings.txt"), path);
            Assert.StartsWith("Morning 138/86", File.ReadAllText(path));
        }

        [Fact]
        public async Task AnAttachmentNamedLikeOneOfAnEarlierMessageIsDownloadedAsItsOwnFile()
        {
            string id;
            // The new attachment is added under the backend's Sync lock, with a fresh id, the same
            // file name as a-3002-1 and different base64 content.
            lock (_hosts.Backend.Sync)
            {
                id = "a-" + _hosts.Backend.NewId();
                _hosts.Backend.Items("attachments").Add(new JsonObject { ["id"] = id, ["messageId"] = "m-3009-1", ["fileName"] = "bp-readings.txt", ["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes("Morning 152/94")), ["expired"] = false });
            }
            var attachments = await SignInAsync();

            var earlier = await attachments.GetAttachmentPathAsync(new GetMessageAttachmentRequest("bp-readings.txt", "a-3002-1", "m-3002-2", "2002"));
            var later = await attachments.GetAttachmentPathAsync(new GetMessageAttachmentRequest("bp-readings.txt", id, "m-3009-1", "2002"));

            Assert.StartsWith("Morning 138/86", File.ReadAllText(earlier));
            // The two files have different contents, which proves the second download did not
            // reuse the first file of the same name.
            Assert.Equal("Morning 152/94", File.ReadAllText(later));
        }

        [Fact]
        public async Task AnExpiredAttachmentOrANameOutsideTheCacheFolderIsNotDownloaded()
        {
            var attachments = await SignInAsync();

            // a-3008-1 must be refused as expired, with any exception type. The "../" name must
            // throw InvalidOperationException in particular.
            await Assert.ThrowsAnyAsync<Exception>(() => attachments.GetAttachmentPathAsync(new GetMessageAttachmentRequest("referral-letter.pdf", "a-3008-1", "m-3008-1", "2003")));
            await Assert.ThrowsAsync<InvalidOperationException>(() => attachments.GetAttachmentPathAsync(new GetMessageAttachmentRequest("../bp-readings.txt", "a-3002-1", "m-3002-2", "2002")));

            // GetFiles lists only the folder's own files. The second check looks one level above
            // the folder, where the "../" name would have led.
            Assert.Empty(Directory.GetFiles(_cache.AttachmentCacheFolder));
            Assert.False(File.Exists(Path.Combine(_cache.AttachmentCacheFolder, "..", "bp-readings.txt")));
        }
    }
}
