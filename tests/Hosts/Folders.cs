/*
 * Two test implementations of the toolbar's folder interfaces keep every file the code under test
 * touches inside temporary folders. FolderLocations answers every folder question with the one
 * folder it was given, so logs, caches and data all land side by side. CacheFolder makes its own
 * attachments folder and supports only the cache-folder and plain save members. The rest throw
 * NotSupportedException, so a test fails loudly if the code under test reaches them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.DataAccess.FileSystem;
using TordeNia.Widget.ViewModels.InTray;

namespace TordeNia.Tests.Hosts
{
    /// <summary>The toolbar's folders, as the App's DirectoryLocationProvider gives them, all in one folder of the test's own.</summary>
    internal sealed class FolderLocations : IDirectoryLocationProvider
    {
        /// <summary>
        /// Every property below returns this unchanged, so any path built from one of them lies
        /// under this folder. Folders from HostsFixture.NewFolder come with a trailing separator.
        /// </summary>
        private readonly string _folder;

        public FolderLocations(string folder)
        {
            _folder = folder;
        }

        public string LocalDataFolder => _folder;
        public string CompanyFolder => _folder;
        public string BuddyFolder => _folder;
        public string WorkFolder => _folder;
        public string ImageCache => _folder;
        public string StorageFolder => _folder;
        public string WebBrowserProfilesFolder => _folder;
        public string DataFolder => _folder;
        public string AppParentFolder => _folder;
    }

    /// <summary>The attachment cache and the file saving of the App's FileSystemRepository, in a folder of the test's own.</summary>
    internal sealed class CacheFolder : IFileSystemRepository
    {
        /// <summary>
        /// Each instance gets a new temporary folder, created by NewFolder. The attachments
        /// subfolder under it exists only after one of the two methods below runs.
        /// </summary>
        public string AttachmentCacheFolder { get; } = Path.Combine(HostsFixture.NewFolder(), "attachments");
        public void EnsureAttachmentCacheFolderExists() => Directory.CreateDirectory(AttachmentCacheFolder);
        public void ClearAttachmentCacheFolder() => Directory.CreateDirectory(AttachmentCacheFolder);
        /// <summary>
        /// fileName is used as the full target path, so a relative name resolves against the
        /// working directory, not the cache folder.
        /// </summary>
        public void SaveFile(byte[] fileData, string fileName) => File.WriteAllBytes(fileName, fileData);
        public string ImageCache => throw new NotSupportedException();
        public List<FileInfo> GetFileInfo() => throw new NotSupportedException();
        public Task SaveFileAsync(Stream stream, string filepath) => throw new NotSupportedException();
        public void CopyToDownloads(string source, string dest, bool openInExplorer = false) => throw new NotSupportedException();
        public void CheckCacheDirectory() => throw new NotSupportedException();
        public Task DeleteFilesAsync(IEnumerable<string> filePaths) => throw new NotSupportedException();
        public Task CleanCacheAsync() => throw new NotSupportedException();
        public void SaveCachedAttachmentAt(string cachedFilePath, GetMessageAttachmentRequest request, bool opensImmediately) => throw new NotSupportedException();
        public Task RunFileActionAsync(string filePath, string fileName, bool opensImmediately) => throw new NotSupportedException();
        public List<FileInfo> GetFile() => throw new NotSupportedException();
    }
}
