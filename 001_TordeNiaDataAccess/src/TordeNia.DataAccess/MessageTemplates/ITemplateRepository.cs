/*
 * Manages practice message templates, template categories, global and campaign templates, and
 * questionnaire templates. Reads of practice templates, categories and questionnaire templates
 * take a bypassCache flag, while global, single and campaign template reads take none. Create and
 * update share one long positional parameter list, update adding templateId after type.
 */
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.MessageTemplates;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TordeNia.DataAccess.MessageTemplates
{
    public interface ITemplateRepository
    {
        Task<GetTemplatesResponse> GetTemplatesAsync(bool bypassCache);
        Task<GetTemplatesResponse> GetGlobalTemplatesAsync();
        Task<GetTemplateResponse> GetTemplateAsync(int id);
        /// <summary>
        /// Several neighbouring arguments share a type (name and body, code and term, canReply and
        /// includeSelfbook), so swapping them still compiles; match the order exactly.
        /// </summary>
        Task<CreateTemplateResponse> CreateTemplateAsync(string name, string body, string type, int categoryId, int? pqTemplateId, string code, string term, bool canReply, bool includeSelfbook, string note);
        Task<ImportTemplatesResponse> ImportTemplatesAsync(List<ImportTemplateRequest> templates);
        Task<ResponseTemplate> UpdateTemplateAsync(string name, string body, string type, int templateId, int categoryId, int? pqTemplateId, string code, string term, bool canReply, bool includeSelfbook, string note);
        Task<TordeNia.Widget.talnoVikApi.Response> DeleteTemplateAsync(int templateId);
        Task<GetCampaignTemplatesResponse> GetCampaignTemplatesAsync();
        /// <summary>
        /// The only synchronous member: it returns the response directly, not a Task.
        /// </summary>
        GetTemplateCategoriesResponse GetTemplatesCategories(bool bypassCache);
        Task<GetTemplateCategoriesResponse> GetGlobalTemplatesCategoriesAsync();
        /// <summary>
        /// Category ids are strings here, while template ids elsewhere are ints.
        /// </summary>
        Task<TordeNia.Widget.talnoVikApi.Response> DeleteTemplateCategoryAsync(string templateCategoryId);
        Task<ResponseTemplateCategory> PostTemplateCategoryAsync(string name, string type);
        Task<ResponseTemplateCategory> UpdateTemplateCategoryAsync(string category, string templateCategoryId, string type);
        Task<PqTemplate[]> GetPqTemplatesAsync(bool bypassCache);
        Task<PqViewerRootResponse> GetPqViewerRootAsync();
    }
}
