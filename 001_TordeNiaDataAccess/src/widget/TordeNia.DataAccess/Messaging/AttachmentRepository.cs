/*
 * Uploads message attachments as multipart HTTP posts and downloads attachments into a local cache
 * folder. The upload methods open the local file, send it with the message id and dispose the
 * stream afterwards. GetAttachmentPathAsync works out a cache path under a per-attachment folder,
 * rejects names that resolve outside that folder and downloads through CacheAsync when the file is
 * missing. All cache work runs under one shared semaphore. DownloadAttachmentAsync then hands the
 * cached path to the file-system repository.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess.FileSystem;
using TordeNia.Widget.DataAccess.Http;
using TordeNia.Widget.ViewModels.InTray;

namespace TordeNia.Widget.DataAccess.Messaging
{
    public class AttachmentRepository : HttpRepositoryBase, IAttachmentRepository
    {
        /// <summary>
        /// A count of 1 lets only one caller at a time run the cache-folder clearing, path check
        /// and download in GetAttachmentPathAsync.
        /// </summary>
        private readonly SemaphoreSlim _cacheSemaphore = new SemaphoreSlim(1);
        private readonly IFileSystemRepository _fileRepository;

        public AttachmentRepository(IEndPoints         endPoints,
                                    ILoggedInTokenProvider tokenProvider,
                                    IFileSystemRepository fileRepository,
                                    IBuddyHttpClientFactory clientFactory, 
                                    IBuddyLoggerFactory loggerFactory)
            : base(tokenProvider, endPoints, clientFactory)
        {
            Logger = loggerFactory.GetLoggerFor<AttachmentRepository>();

            _fileRepository = fileRepository;
        }

        protected override IBuddyLogger Logger { get; }

        public async Task UploadAsync(string messageId, FileInfo info)
        {
            // Declared outside the using block so the finally disposes the file stream even if
            // building the multipart content fails after the file is opened.
            Stream stream = null;

            try
            {
                using (var content = new MultipartFormDataContent())
                {
                    stream = GetFileStream(info);

                    HttpContent fileContent = new StreamContent(stream);

                    // Each UTF-8 byte becomes one char in the range 0–255, so the header holds the
                    // name's raw UTF-8 bytes; "é" (bytes 0xC3 0xA9) becomes two chars.
                    var fileNameToUse = Encoding.UTF8.GetBytes(info.Name).Select(b => (char)b).ToArray();
                    var  nameForFile   = new string(fileNameToUse);

                    fileContent.Headers.Add("Name", nameForFile);

                    content.Add(fileContent);

                    content.Add(new StringContent(messageId), "MessageId");

                    await PostAsync(EndPoints.UploadAttachment, content);
                }
            }
            finally
            {
                stream   ?.Dispose();
            }
        }

        public async Task UploadFileForClinicianEmailAsync(string messageId, FileInfo info)
        {
            Stream stream = null;

            try
            {
                using (var content = new MultipartFormDataContent())
                {
                    stream = GetFileStream(info);

                    HttpContent fileContent = new StreamContent(stream);

                    var fileNameToUse = Encoding.UTF8.GetBytes(info.Name).Select(b => (char)b).ToArray();
                    var nameForFile   = new string(fileNameToUse);

                    fileContent.Headers.Add("Name", nameForFile);

                    content.Add(fileContent);

                    content.Add(new StringContent(messageId), "MessageId");

                    // Same body as UploadAsync, but the message id is also formatted into the
                    // endpoint URL.
                    await PostAsync(string.Format(EndPoints.UploadAttachmentForClinicianEmail, messageId), content);
                }
            }
            finally
            {
                stream?.Dispose();
            }
        }

        public async Task<string> GetAttachmentPathAsync(GetMessageAttachmentRequest request)
        {
            await _cacheSemaphore.WaitAsync();

            try
            {
                // Runs inside the semaphore, so this call on the cache folder cannot overlap
                // another caller's download into it.
                _fileRepository.ClearAttachmentCacheFolder();

                var cachedPath = Path.Combine(_fileRepository.AttachmentCacheFolder, request.Id, request.AttachmentName);

                // A name such as "..\x.txt" resolves to the cache folder itself, outside the
                // request.Id folder, so the request is rejected before any file access.
                if (!IsInsideFolder(Path.Combine(_fileRepository.AttachmentCacheFolder, request.Id), cachedPath))
                {
                    throw new InvalidOperationException($"Invalid attachment file name {request.AttachmentName}");
                }

                // The path is returned once the file exists, whether found here or written by
                // CacheAsync.
                if (!File.Exists(cachedPath)) 
                {
                    await CacheAsync(request.Id, cachedPath);
                }

                return cachedPath;
            }
            finally
            {
                _cacheSemaphore.Release();
            }

        }

        public async Task DownloadAttachmentAsync(GetMessageAttachmentRequest request)
        {
            // The semaphore is released once this returns, so saving the cached file runs outside
            // the lock.
            var cachedFilePath = await GetAttachmentPathAsync(request);

            _fileRepository.SaveCachedAttachmentAt(cachedFilePath, request, opensImmediately: true);
        }

        private async Task CacheAsync(string id, string cachedFilePath)
        {
            using var content = await GetAsync(EndPoints.DownloadFile(id));

            using var stream = await content.ReadAsStreamAsync();

            // Creates the request.Id folder, which may not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(cachedFilePath));

            try
            {
                // FileMode.Create overwrites any file already at this path.
                using (var file = new FileStream(cachedFilePath, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize: 1024*4, useAsync: true))
                {
                    await stream.CopyToAsync(file);
                }
            }
            catch
            {
                // Removes a partly written file, so a later File.Exists check in
                // GetAttachmentPathAsync does not treat a truncated download as cached; the
                // original exception is rethrown.
                File.Delete(cachedFilePath);
                throw;
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            var baseFolder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);

            // The trailing separator stops "C:\cache\12" from matching a path under
            // "C:\cache\123\". Matching ignores case.
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFolder += Path.DirectorySeparatorChar;
            }

            return Path.GetFullPath(path).StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }

        private FileStream GetFileStream(FileInfo info)
        {
            try
            {
                return File.Open(path: info.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch(Exception ex)
            {
                var  message = $"Failed to open {info.Name}";
                Logger.Error(ex, message);

                // The caller gets the file name in the message, with the original error as the
                // inner exception, after it has been logged.
                throw new Exception(message, ex);
            }
        }
    }
}
