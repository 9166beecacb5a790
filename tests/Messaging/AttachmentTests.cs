using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TordeNia.Tests.Hosts;
using TordeNia.Widget.DataAccess.FileSystem;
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

            Assert.Equal(Path.Combine(_cache.AttachmentCacheFolder, "bp-readings.txt"), path);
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

    /// <summary>The attachment cache of the App's FileSystemRepository, in a folder of the test's own.</summary>
    internal sealed class CacheFolder : IFileSystemRepository
    {
        public string AttachmentCacheFolder { get; } = Path.Combine(HostsFixture.NewFolder(), "attachments");
        public void EnsureAttachmentCacheFolderExists() => Directory.CreateDirectory(AttachmentCacheFolder);
        public void ClearAttachmentCacheFolder() => Directory.CreateDirectory(AttachmentCacheFolder);
        public string ImageCache => throw new NotSupportedException();
        public List<FileInfo> GetFileInfo() => throw new NotSupportedException();
        public Task SaveFileAsync(Stream stream, string filepath) => throw new NotSupportedException();
        public void CopyToDownloads(string source, string dest, bool openInExplorer = false) => throw new NotSupportedException();
        public void CheckCacheDirectory() => throw new NotSupportedException();
        public Task DeleteFilesAsync(IEnumerable<string> filePaths) => throw new NotSupportedException();
        public Task CleanCacheAsync() => throw new NotSupportedException();
        public void SaveFile(byte[] fileData, string fileName) => throw new NotSupportedException();
        public void SaveCachedAttachmentAt(string cachedFilePath, GetMessageAttachmentRequest request, bool opensImmediately) => throw new NotSupportedException();
        public Task RunFileActionAsync(string filePath, string fileName, bool opensImmediately) => throw new NotSupportedException();
        public List<FileInfo> GetFile() => throw new NotSupportedException();
    }
}
