/*
 * Immutable record that pairs a cache key with the URL an attachment is downloaded from and the
 * file path of its cached copy, all set once by the constructor.
 */
namespace TordeNia.Widget.DataAccess.Messaging
{
    #region DataClasses
    public class AttachmentCacheRecord
    {
        public AttachmentCacheRecord(string cacheKey, string downloadUrl, string cacheFilePath)
        {
            this.CacheKey = cacheKey;
            this.DownloadUrl = downloadUrl;
            this.CacheFilePath = cacheFilePath;
        }

        public string CacheKey { get; }
        public string CacheFilePath { get; }
        public string DownloadUrl { get; }
    }

    #endregion
}
