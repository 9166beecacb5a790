/*
 * Fetches message attachments into a local cache folder and hands the cached file to the file
 * system repository. GetFilePathAsync downloads only when the cache file is missing.
 * DownloadFileAsync resolves that path first and then asks for the file action. A one-slot
 * semaphore runs lookups and downloads one at a time, so two requests cannot write the same file
 * together.
 */
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DataAccess.FileSystem;
using TordeNia.Widget.DataAccess.Http;
using TordeNia.Widget.ViewModels.InTray;

namespace TordeNia.DataAccess.File
{
  public class FileRepository : HttpRepositoryBase, IFileRepository
  {
    private readonly IFileSystemRepository _fileSystemRepository;
    private readonly SemaphoreSlim _cacheSemaphore = new SemaphoreSlim(1);

    public FileRepository(
      IBuddyHttpClientFactory clientFactory,
      ILoggedInTokenProvider tokenProvider,
      IFileSystemRepository fileSystemRepository,
      IBuddyLoggerFactory buddyLoggerFactory,
      IEndPoints endPoints) : base(tokenProvider, endPoints, clientFactory)
    {
      _fileSystemRepository = fileSystemRepository;
      Logger = buddyLoggerFactory.GetLoggerFor<FileRepository>();
    }

    public async Task DownloadFileAsync(GetMessageAttachmentRequestAsDownload request)
    {
      var filePath = await GetFilePathAsync(request);
      _fileSystemRepository.RunFileActionAsync(filePath, request.AttachmentName, true);
    }

    /// <summary>
    /// If it's already cached, then return path
    /// </summary>
    public async Task<string> GetFilePathAsync(GetMessageAttachmentRequestAsDownload request)
    {
      await _cacheSemaphore.WaitAsync();
      try
      {
        _fileSystemRepository.EnsureAttachmentCacheFolderExists();
        // The cache name is the id plus the lower-cased extension, e.g. Id "42" with "Report.PDF"
        // gives "<folder>\42.pdf".
        var cachedFilePath = string.Concat(
          _fileSystemRepository.AttachmentCacheFolder,
          "\\",
          request.Id,
          Path.GetExtension(request.AttachmentName).ToLowerInvariant());

        if (!System.IO.File.Exists(cachedFilePath))
        {
          await CacheAsync(request.Id, cachedFilePath);
        }

        return cachedFilePath;
      }
      finally
      {
        // Released in finally so a failed download does not leave later callers waiting forever.
        _cacheSemaphore.Release();
      }
    }

    private async Task CacheAsync(string id, string cachedFilePath)
    {
      try
      {
        using (HttpContent content = await GetAsync(EndPoints.DownloadFile(id), null, true))
        using (Stream ms = await content.ReadAsStreamAsync())
        using (var fs = new FileStream(cachedFilePath, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, true))
        {
          await ms.CopyToAsync(fs);
        }
      }
      catch
      {
        // Removes a partly written file, otherwise the existence check would treat it as cached
        // next time.
        System.IO.File.Delete(cachedFilePath);
        throw;
      }
    }

    protected override IBuddyLogger Logger { get; }
  }
}
