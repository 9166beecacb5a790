/*
 * Fetches installer update metadata and installer packages over HTTP from the host named in the
 * settings. ApplicationRepository leaves the request mechanics to HttpRepositoryBase and supplies
 * the base URL, a JSON Accept header and a logger through overridden members. GetUpdateInfosAsync
 * deserializes the installer list into InstallerInfo records, and DownloadPackageAsync streams one
 * installer's response body into a local file.
 */
namespace TordeNia.Widget.ApplicationUpdates
{
    using BuddyCommon;
    using Common.Logging;
    using DataAccess;
    using DataAccess.Http;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Http;
    using System.Threading.Tasks;

    public class ApplicationRepository : HttpRepositoryBase, IApplicationRepository
    {
        private readonly ISettingsProvider _settingsProvider;

        public ApplicationRepository(
            ILoggedInTokenProvider tokenProvider
            , IEndPoints endPoints
            , IBuddyHttpClientFactory clientFactory
            , IBuddyLoggerFactory buddyLoggerFactory
            , ISettingsProvider settingsProvider)
            : base(tokenProvider, endPoints, clientFactory)
        {
            Logger = buddyLoggerFactory.GetLoggerFor<ApplicationRepository>();
            _settingsProvider = settingsProvider;
        }

        public async Task<InstallerInfo[]> GetUpdateInfosAsync()
        {
            var content = await GetAsync(
                "update-info/installers"
                , null, true);

            // The whole response body is deserialized as a JSON array of installer entries, one
            // InstallerInfo per element.
            var infos = await GetDataFromContentAsync<InstallerInfo[]>(content);

            return infos;
        }

        protected override IBuddyLogger Logger { get; }

        /// <summary>
        /// This is read from the settings on every access, so a changed InstallerHostName applies
        /// to the next request without rebuilding the repository.
        /// </summary>
        protected override string BaseUrl =>
            _settingsProvider.InstallerHostName;

        /// <summary>
        /// A new dictionary is built on each access, so a caller that mutates it cannot affect
        /// later requests.
        /// </summary>
        protected override Dictionary<string, string> DefaultRequestHeaders =>
            new Dictionary<string, string> { { "Accept", "application/json" } };

        public async Task DownloadPackageAsync(string installerId, string filePath)
        {
            // FileMode.Create overwrites any existing file, and FileShare.None keeps others out
            // while it is written. The usings dispose the file stream, then the response stream,
            // then the content.
            using (var content = await GetInstallerContentAsync(installerId))
            using (var contentStream = await content.ReadAsStreamAsync())
            using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                await contentStream.CopyToAsync(fileStream);
        }

        /// <summary>
        /// Returns undisposed HttpContent, so the caller owns it and must dispose it, as
        /// DownloadPackageAsync does.
        /// </summary>
        async Task<HttpContent> GetInstallerContentAsync(string installerId)
        {
            HttpContent content;

            content = await GetAsync(
                $"update-info/installers/{installerId}?temporaryFile=0", null, true);

            return content;
        }
    }

    /// <summary>
    /// Newtonsoft fills these properties by their JsonProperty names. Fields missing from the JSON
    /// keep their defaults: null, 0 or false.
    /// </summary>
    public class InstallerInfo
    {
        [JsonProperty("installerId")]
        public string InstallerId { get; set; }

        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("productVersion")]
        public string ProductVersion { get; set; }

        [JsonProperty("sequenceNumber")]
        public int SequenceNumber { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("installerContext")]
        public string InstallerContext { get; set; }

        [JsonProperty("installerType")]
        public string InstallerType { get; set; }

        [JsonProperty("targetVersions")]
        public string[] TargetVersions { get; set; }

        [JsonProperty("isInstallerRequired")]
        public bool IsInstallerRequired { get; set; }

        [JsonProperty("isForceNotify")]
        public bool IsForceNotify { get; set; }

        [JsonProperty("isLatestVersionPreviouslyDownloaded")]
        public bool IsLatestVersionPreviouslyDownloaded { get; set; }
    }
}
