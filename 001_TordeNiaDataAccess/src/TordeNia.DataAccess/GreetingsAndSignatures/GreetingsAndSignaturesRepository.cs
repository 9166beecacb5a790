/*
 * Reads and writes the logged-in user's greetings and signatures over HTTP and keeps a per-user
 * copy of the last read. Reads go through GetGreetingsAndSignaturesInternal, which returns the
 * cached result if it is at most three minutes old and otherwise calls the endpoint. If that call
 * returns no greetings and no signatures, it first copies any non-empty texts from settings to the
 * server, then fetches again. Each add or update sends its request and then refetches with the
 * cache bypassed, so later reads see the change. A TaskCanceledException is turned into a
 * BadRequest status on the returned result instead of being thrown.
 */
using TordeNia.Widget;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TordeNia.Widget.BuddyCommon;
using System.Net.Http.Formatting;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DataAccess.Http;
using System.Linq;

namespace TordeNia.DataAccess.GreetingsAndSignatures
{
    public class GreetingsAndSignaturesRepository : HttpRepositoryBase, IGreetingsAndSignaturesRepository
    {
        private readonly ILoggedInTokenProvider _loggedInTokenProvider;
        private readonly ISettingsProvider _settings;

        /// <summary>
        /// Keyed by LoggedInUserId, so users who log in one after another on the same instance keep
        /// separate entries. An entry is valid only while CachedGreetingResponseTime holds the same
        /// key, and both are written together after every completed fetch.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, GetGreetingsAndSignaturesResult> CachedGreetingsAndSignatures = new System.Collections.Generic.Dictionary<string, GetGreetingsAndSignaturesResult>();
        private System.Collections.Generic.Dictionary<string, DateTime> CachedGreetingResponseTime = new System.Collections.Generic.Dictionary<string, DateTime>();
        /// <summary>
        /// Lifetime of a cache entry in seconds: 3 * 60 = 180. It is compared against
        /// TimeSpan.TotalSeconds.
        /// </summary>
        private readonly double _cacheValidity = 3 * 60;

        public GreetingsAndSignaturesRepository(IEndPoints endPoints, ILoggedInTokenProvider tokenProvider,
            IBuddyHttpClientFactory clientFactory, ISettingsProvider settingsProvider, IBuddyLoggerFactory loggerFactory)
            : base(tokenProvider, endPoints, clientFactory)
        {
            // Logger is a get-only auto-property, so it can only be set here in the constructor.
            // The base class uses it through the abstract override.
            Logger = loggerFactory.GetLoggerFor<GreetingsAndSignaturesRepository>();
            _loggedInTokenProvider = tokenProvider;
            _settings = settingsProvider;
        }

        protected override IBuddyLogger Logger { get; }

        public async Task<GetGreetingsAndSignaturesResult> GetGreetingsAndSignatures()
        {
            return await GetGreetingsAndSignaturesInternal(false);
        }

        /// <summary>
        /// When bypassCache is true, the age check is skipped and the server is always called, but
        /// the result is still stored in the cache. The write methods rely on this to refresh the
        /// cache after a change.
        /// </summary>
        private async Task<GetGreetingsAndSignaturesResult> GetGreetingsAndSignaturesInternal(bool bypassCache)
        {
            if (!bypassCache)
            {
                // Example: an entry stored at time t and read 179 seconds later gives 179 ≤ 180,
                // so the cached object is returned. The same entry read 181 seconds after t misses
                // and triggers a new fetch.
                if (CachedGreetingsAndSignatures.ContainsKey(_loggedInTokenProvider.LoggedInUserId) &&
                    CachedGreetingResponseTime.ContainsKey(_loggedInTokenProvider.LoggedInUserId))
                {
                    var currentTime = DateTime.UtcNow;
                    var cachedTime = CachedGreetingResponseTime[_loggedInTokenProvider.LoggedInUserId];
                    var timeDifference = currentTime - cachedTime;
                    if (timeDifference.TotalSeconds <= _cacheValidity)
                    {
                        return CachedGreetingsAndSignatures[_loggedInTokenProvider.LoggedInUserId];
                    }
                }
            }
            // If the request is cancelled before the first deserialization, this empty instance is
            // the one marked BadRequest and returned. Cancellation after that point marks whatever
            // result was last assigned.
            GetGreetingsAndSignaturesResult result = new GetGreetingsAndSignaturesResult();
            try
            {
                //Call original
                var httpResult = await GetAsync(EndPoints.GetGreetingsAndSignatures, null, true);
                result = await GetDataFromContentAsync<GetGreetingsAndSignaturesResult>(httpResult);
                // Both lists being empty is treated as a user who has never saved any greetings or
                // signatures on the server. The texts held in settings are uploaded, and the list
                // is read a second time so the uploaded items are returned.
                if (result.Greetings.Count == 0 && result.Signatures.Count == 0)
                {
                    //Migrate and try again
                    await MigrateGreetingsAndSignatures();
                    httpResult = await GetAsync(EndPoints.GetGreetingsAndSignatures, null, true);
                    result = await GetDataFromContentAsync<GetGreetingsAndSignaturesResult>(httpResult);
                }

                // This point is reached only when no fetch was cancelled. A cancelled fetch leaves
                // any older entry and its timestamp as they were.
                if (CachedGreetingResponseTime.ContainsKey(_loggedInTokenProvider.LoggedInUserId))
                {
                    CachedGreetingResponseTime[_loggedInTokenProvider.LoggedInUserId] = DateTime.UtcNow;
                }
                else
                {
                    CachedGreetingResponseTime.Add(_loggedInTokenProvider.LoggedInUserId, DateTime.UtcNow);
                }
                if (CachedGreetingsAndSignatures.ContainsKey(_loggedInTokenProvider.LoggedInUserId))
                {
                    CachedGreetingsAndSignatures[_loggedInTokenProvider.LoggedInUserId] = result;
                }
                else
                {
                    CachedGreetingsAndSignatures.Add(_loggedInTokenProvider.LoggedInUserId, result);
                }
            }
            catch (TaskCanceledException)
            {
                // Only cancellation is caught here. Any other exception from GetAsync or
                // deserialization reaches the caller, and nothing is cached.
                result.SetStatus(HttpStatusCode.BadRequest);
            }
            return result;
        }

        public async Task<UpdateSignatureOrGreetingResult> AddGreeting(UpdateSignatureOrGreetingRequest request)
        {
            UpdateSignatureOrGreetingResult result = new UpdateSignatureOrGreetingResult();
            // An empty or null text is replaced with the literal "[USERNAME]" placeholder. This
            // changes the caller's request object itself, not a copy.
            if (string.IsNullOrEmpty(request.ItemContent))
            {
                request.ItemContent = "[USERNAME]";
            }
            try
            {
                var httpResult = await PostAsync(EndPoints.AddGreeting, request);
                result = await GetDataFromContentAsync<UpdateSignatureOrGreetingResult>(httpResult);
                // Its returned value is discarded; the call exists only to refresh the cache. It
                // catches its own cancellation, so a failed refresh does not change this method's
                // result.
                await GetGreetingsAndSignaturesInternal(true);
            }
            catch (TaskCanceledException)
            {
                result.SetStatus(HttpStatusCode.BadRequest);
            }
            return result;
        }

        public async Task<UpdateSignatureOrGreetingResult> UpdateGreeting(int greetingId, UpdateSignatureOrGreetingRequest request)
        {
            UpdateSignatureOrGreetingResult result = new UpdateSignatureOrGreetingResult();
            if (string.IsNullOrEmpty(request.ItemContent))
            {
                request.ItemContent = "[USERNAME]";
            }
            try
            {
                // The greeting is addressed by Id in the endpoint path; the request body carries
                // the new content.
                var httpResult = await PutAsync(EndPoints.UpdateGreeting(greetingId.ToString()), request);
                result = await GetDataFromContentAsync<UpdateSignatureOrGreetingResult>(httpResult);
                await GetGreetingsAndSignaturesInternal(true);
            }
            catch (TaskCanceledException)
            {
                result.SetStatus(HttpStatusCode.BadRequest);
            }
            catch
            {
                throw;
            }
            return result;
        }

        public async Task<UpdateSignatureOrGreetingResult> UpdateGreetingByType(UpdateSignatureOrGreetingRequest request)
        {
            //Get greetings
            var greetings = await GetGreetingsAndSignatures();
            if (greetings.Greetings == null)
            {
                UpdateSignatureOrGreetingResult failed = new UpdateSignatureOrGreetingResult();
                failed.SetStatus(HttpStatusCode.BadRequest);
                return failed;
            }
            // Exactly one greeting with the request's ItemType is updated in place using its Id.
            // Zero matches, or two or more, lead to an add. For example, two existing greetings of
            // the same type result in a third being posted.
            if(greetings.Greetings.Where(g => g.ItemType == request.ItemType).Count() == 1)
            {
                return await UpdateGreeting(greetings.Greetings.Where(g => g.ItemType == request.ItemType).First().Id, request);
            } 
            else
            {
                return await AddGreeting(request);
            }
        }

        public Task<UpdateSignatureOrGreetingResult> DeleteGreeting(int greetingId)
        {
            // Deleting is not offered by this repository; every call throws NotSupportedException.
            throw new NotSupportedException();
        }

        public async Task<UpdateSignatureOrGreetingResult> AddSignature(UpdateSignatureOrGreetingRequest request)
        {
            UpdateSignatureOrGreetingResult result = new UpdateSignatureOrGreetingResult();
            if (string.IsNullOrEmpty(request.ItemContent))
            {
                request.ItemContent = "[USERNAME]";
            }
            try
            {
                var httpResult = await PostAsync(EndPoints.AddSignature, request);
                result = await GetDataFromContentAsync<UpdateSignatureOrGreetingResult>(httpResult);
                // Like the greeting methods, this refreshes the cache after the write, uses
                // "[USERNAME]" for empty text and maps cancellation to BadRequest.
                await GetGreetingsAndSignaturesInternal(true);
            }
            catch (TaskCanceledException)
            {
                result.SetStatus(HttpStatusCode.BadRequest);
            }
            return result;
        }

        public async Task<UpdateSignatureOrGreetingResult> UpdateSignature(int signatureId, UpdateSignatureOrGreetingRequest request)
        {
            UpdateSignatureOrGreetingResult result = new UpdateSignatureOrGreetingResult();
            if (string.IsNullOrEmpty(request.ItemContent))
            {
                request.ItemContent = "[USERNAME]";
            }
            try
            {
                // The signature is addressed by Id in the path, matching how UpdateGreeting
                // addresses greetings.
                var httpResult = await PutAsync(EndPoints.UpdateSignature(signatureId.ToString()), request);
                result = await GetDataFromContentAsync<UpdateSignatureOrGreetingResult>(httpResult);
                await GetGreetingsAndSignaturesInternal(true);
            }
            catch (TaskCanceledException)
            {
                result.SetStatus(HttpStatusCode.BadRequest);
            }
            return result;
        }

        public async Task<UpdateSignatureOrGreetingResult> UpdateSignatureByType(UpdateSignatureOrGreetingRequest request)
        {
            //Get signatures
            var greetings = await GetGreetingsAndSignatures();
            // A null Signatures list on the cached or fetched result returns a BadRequest result
            // without calling the server.
            if (greetings.Signatures == null)
            {
                UpdateSignatureOrGreetingResult failed = new UpdateSignatureOrGreetingResult();
                failed.SetStatus(HttpStatusCode.BadRequest);
                return failed;
            }
            // The same rule as for greetings applies: update only when exactly one signature has
            // this ItemType, otherwise add a new one.
            if (greetings.Signatures.Where(g => g.ItemType == request.ItemType).Count() == 1)
            {
                return await UpdateSignature(greetings.Signatures.Where(g => g.ItemType == request.ItemType).First().Id, request);
            }
            else
            {
                return await AddSignature(request);
            }
        }

        public Task<UpdateSignatureOrGreetingResult> DeleteSignature(int signatureId)
        {
            // Signatures cannot be deleted here either; this always throws NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Up to four settings texts are uploaded in order: the standard greeting, the greeting for
        /// minors, the greeting without title, then the signature. An empty or null setting is
        /// skipped. Each upload is a full AddGreeting or AddSignature call, including its
        /// cache-refreshing fetch.
        /// </summary>
        private async Task MigrateGreetingsAndSignatures()
        {
            //Standard Greeting using title
            if (!string.IsNullOrEmpty(_settings.MessageGreetingsText))
            {
                //Original - migrate title (if there)
                UpdateSignatureOrGreetingRequest request = new UpdateSignatureOrGreetingRequest();
                request.GreetingOrSignatureType = GreetingAndSignaturesEnums.StandardGreeting;
                request.ItemContent = _settings.MessageGreetingsText;
                // Settings texts are copied unchanged, so no automatic placeholders are assumed to
                // be present in them.
                request.HasAutomaticPlaceholders = false; //As we just migrated the title only
                await AddGreeting(request);
            }

            if (!string.IsNullOrEmpty(_settings.MessageGreetingsTextForMinor))
            {
                //greeting when user is a minor
                UpdateSignatureOrGreetingRequest request = new UpdateSignatureOrGreetingRequest();
                // Sent as a separate greeting type, so it does not replace the standard greeting
                // posted just before it.
                request.GreetingOrSignatureType = GreetingAndSignaturesEnums.GreetingForMinor;
                request.ItemContent = _settings.MessageGreetingsTextForMinor;
                request.HasAutomaticPlaceholders = false;
                await AddGreeting(request);
            }

            if (!string.IsNullOrEmpty(_settings.MessageGreetingsTextWithoutTitle))
            {
                //greeting without a title
                UpdateSignatureOrGreetingRequest request = new UpdateSignatureOrGreetingRequest();
                // Uses the same pattern as the two greetings above; only the type and the source
                // setting differ.
                request.GreetingOrSignatureType = GreetingAndSignaturesEnums.GreetingWithoutTitle;
                request.ItemContent = _settings.MessageGreetingsTextWithoutTitle;
                request.HasAutomaticPlaceholders = false;
                await AddGreeting(request);
            }

            if (!string.IsNullOrEmpty(_settings.UserSignatureText))
            {
                //signature
                UpdateSignatureOrGreetingRequest request = new UpdateSignatureOrGreetingRequest();
                request.GreetingOrSignatureType = GreetingAndSignaturesEnums.UserSignature;
                request.ItemContent = _settings.UserSignatureText;
                request.HasAutomaticPlaceholders = false;
                // The signature goes to the signature endpoint through AddSignature, not
                // AddGreeting.
                await AddSignature(request);
            }
        }
    }
}
