/*
 * Reads and changes message templates, their categories, questionnaire templates and campaign
 * templates on the backend. Three lists are held in fields: the user's templates, their categories
 * and the questionnaire templates. Each is fetched only when it is missing or when the caller asks
 * to bypass the cache. Every create, import, update or delete goes through Changed, which empties
 * the template and category caches so the next read fetches them again. Every response read
 * through GetResponseAsync or Changed is marked with status OK before it is returned.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DataAccess.Http;
using TordeNia.Widget.MessageTemplates;
using TordeNia.Widget.talnoVikApi;

namespace TordeNia.DataAccess.MessageTemplates
{
    public class TemplateRepository : HttpRepositoryBase, ITemplateRepository
    {
        /// <summary>
        /// The global template and category reads send this as type=practice, and neither result is
        /// cached.
        /// </summary>
        private const string PracticeTemplateType = "practice";

        /// <summary>
        /// Filled by GetTemplatesAsync and emptied by Changed. Null means the next read must fetch.
        /// </summary>
        private GetTemplatesResponse _cachedTemplates;
        /// <summary>
        /// Filled by GetTemplatesCategories and emptied by Changed. Null means the next read must
        /// fetch.
        /// </summary>
        private GetTemplateCategoriesResponse _cachedCategories;
        /// <summary>
        /// Only GetPqTemplatesAsync fills this. Changed does not empty it, so only a read with
        /// bypassCache replaces it.
        /// </summary>
        private PqTemplate[] _cachedPqTemplates;

        public TemplateRepository(IEndPoints endPoints, ILoggedInTokenProvider tokenProvider,
            IBuddyHttpClientFactory clientFactory, IBuddyLoggerFactory loggerFactory)
            : base(tokenProvider, endPoints, clientFactory)
        {
            Logger = loggerFactory.GetLoggerFor<TemplateRepository>();
        }

        protected override IBuddyLogger Logger { get; }

        public async Task<GetTemplatesResponse> GetTemplatesAsync(bool bypassCache)
        {
            // Example: the first call, or any call with bypassCache true, fetches and stores the
            // list. A later call with false returns the same stored object until a change clears
            // it.
            if (bypassCache || _cachedTemplates == null)
            {
                _cachedTemplates = await GetResponseAsync<GetTemplatesResponse>(EndPoints.Templates);
            }

            return _cachedTemplates;
        }

        public async Task<GetTemplatesResponse> GetGlobalTemplatesAsync()
        {
            return await GetResponseAsync<GetTemplatesResponse>(EndPoints.Templates, PracticeTemplateType);
        }

        public async Task<GetTemplateResponse> GetTemplateAsync(int id)
        {
            // Fetched by id on each call, with no cache.
            return await GetResponseAsync<GetTemplateResponse>($"{EndPoints.Templates}/{id}");
        }

        public async Task<CreateTemplateResponse> CreateTemplateAsync(string name, string body, string type, int categoryId, int? pqTemplateId, string code, string term, bool canReply, bool includeSelfbook, string note)
        {
            // Create and update build the same body; update also sets the id.
            var template = NewTemplate(name, body, type, categoryId, pqTemplateId, code, term, canReply, includeSelfbook, note);
            var content = await PostAsync(EndPoints.Templates, template);
            return await ReadChangeAsync<CreateTemplateResponse>(content);
        }

        public async Task<ImportTemplatesResponse> ImportTemplatesAsync(List<ImportTemplateRequest> templates)
        {
            var content = await PostAsync(EndPoints.TemplateImport, templates);
            // The whole list is posted as one body, and the reply is read as
            // ImportTemplatesResponse.
            return await ReadChangeAsync<ImportTemplatesResponse>(content);
        }

        public async Task<ResponseTemplate> UpdateTemplateAsync(string name, string body, string type, int templateId, int categoryId, int? pqTemplateId, string code, string term, bool canReply, bool includeSelfbook, string note)
        {
            var template = NewTemplate(name, body, type, categoryId, pqTemplateId, code, term, canReply, includeSelfbook, note);
            // The id goes both into the body and into the URL.
            template.id = templateId;
            var content = await PutAsync($"{EndPoints.Templates}/{templateId}", template);
            return await ReadChangeAsync<ResponseTemplate>(content);
        }

        public async Task<Response> DeleteTemplateAsync(int templateId)
        {
            // No reply body is read. The returned Response is a new one marked OK, and the caches
            // are cleared as for any other change.
            await DeleteAsync($"{EndPoints.Templates}/{templateId}", (HttpContent)null);
            return Changed(new Response());
        }

        public async Task<GetCampaignTemplatesResponse> GetCampaignTemplatesAsync()
        {
            return await GetResponseAsync<GetCampaignTemplatesResponse>(EndPoints.CampaignTemplates);
        }

        public GetTemplateCategoriesResponse GetTemplatesCategories(bool bypassCache)
        {
            if (bypassCache || _cachedCategories == null)
            {
                // Unlike the other reads, this one is synchronous: it waits for the request on the
                // calling thread before caching the result.
                _cachedCategories = GetResponseAsync<GetTemplateCategoriesResponse>(EndPoints.TemplateCategories).GetAwaiter().GetResult();
            }

            return _cachedCategories;
        }

        public async Task<GetTemplateCategoriesResponse> GetGlobalTemplatesCategoriesAsync()
        {
            return await GetResponseAsync<GetTemplateCategoriesResponse>(EndPoints.TemplateCategories, PracticeTemplateType);
        }

        public async Task<Response> DeleteTemplateCategoryAsync(string templateCategoryId)
        {
            await DeleteAsync($"{EndPoints.TemplateCategories}/{templateCategoryId}", (HttpContent)null);
            return Changed(new Response());
        }

        public async Task<ResponseTemplateCategory> PostTemplateCategoryAsync(string name, string type)
        {
            var content = await PostAsync(EndPoints.TemplateCategories, new TemplateCategory { name = name, type = type });
            return await ReadChangeAsync<ResponseTemplateCategory>(content);
        }

        public async Task<ResponseTemplateCategory> UpdateTemplateCategoryAsync(string category, string templateCategoryId, string type)
        {
            var content = await PutAsync($"{EndPoints.TemplateCategories}/{templateCategoryId}", new TemplateCategory { name = category, type = type });
            return await ReadChangeAsync<ResponseTemplateCategory>(content);
        }

        public async Task<PqTemplate[]> GetPqTemplatesAsync(bool bypassCache)
        {
            if (bypassCache || _cachedPqTemplates == null)
            {
                // Read without GetResponseAsync because an array is not a Response, so no status
                // is set on it.
                var content = await GetAsync(EndPoints.PqTemplates, null, true);
                _cachedPqTemplates = await GetDataFromContentAsync<PqTemplate[]>(content);
            }

            return _cachedPqTemplates;
        }

        public async Task<PqViewerRootResponse> GetPqViewerRootAsync()
        {
            // Not cached: each call fetches the viewer root again.
            var content = await GetAsync(EndPoints.PqViewerRoot, null, true);
            return await GetDataFromContentAsync<PqViewerRootResponse>(content);
        }

        private static Template NewTemplate(string name, string body, string type, int categoryId, int? pqTemplateId, string code, string term, bool canReply, bool includeSelfbook, string note)
        {
            return new Template
            {
                name = name,
                body = body,
                type = type,
                categoryId = categoryId,
                pqTemplateId = pqTemplateId,
                code = code,
                term = term,
                canReply = canReply,
                includeSelfbook = includeSelfbook,
                note = note,
            };
        }

        private async Task<T> GetResponseAsync<T>(string endPoint, string type = null) where T : Response
        {
            // Without a type no query string is sent; with one it becomes type=value.
            var query = type == null ? null : new Dictionary<string, string> { { "type", type } };
            var content = await GetAsync(endPoint, query, true);
            var response = await GetDataFromContentAsync<T>(content);
            // The status is set here after a successful read, not read from the HTTP reply.
            response.StatusCode = HttpStatusCode.OK;
            return response;
        }

        /// <summary>Reads the answer to a change; the lists held from before it are fetched again when next asked for.</summary>
        private async Task<T> ReadChangeAsync<T>(HttpContent content) where T : Response
        {
            return Changed(await GetDataFromContentAsync<T>(content));
        }

        private T Changed<T>(T response) where T : Response
        {
            // Only these two caches are cleared; the questionnaire template cache is left as it
            // is.
            _cachedTemplates = null;
            _cachedCategories = null;
            response.StatusCode = HttpStatusCode.OK;
            return response;
        }
    }
}
