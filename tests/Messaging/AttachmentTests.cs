using System;
using System.IO;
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

            Assert.Equal(Path.Combine(_cache.AttachmentCacheFolder, "a-3002-1", "bp-readings.txt"), path);
            Assert.StartsWith("Morning 138/86", File.ReadAllText(path));
        }

        [Fact]
        public async Task AnExpiredAttachmentOrANameOutsideTheCacheFolderIsNotDownloaded()
        {
            var attachments = await SignInAsync();

            await Assert.ThrowsAnyAsync<Exception>(() => attachments.GetAttachmentPathAsync(new GetMessageAttachmentRequest("referral-letter.pdf", "a-3008-1", "m-3008-1", "2003")));
            await Assert.ThrowsAsync<InvalidOperationException>(() => attachments.GetAttachmentPathAsync(new GetMessageAttachmentRequest("../bp-readings.txt", "a-3002-1", "m-3002-2", "2002")));

            Assert.Empty(Directory.GetFiles(_cache.AttachmentCacheFolder));
            Assert.False(File.Exists(Path.Combine(_cache.AttachmentCacheFolder, "..", "bp-readings.txt")));
        }
    }
}
