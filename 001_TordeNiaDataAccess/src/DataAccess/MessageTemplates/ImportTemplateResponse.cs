/*
 * Describes the outcome of a template import. ImportTemplatesResponse splits the per-template
 * results into succeeded and failed lists, and each ImportTemplateResponse gives a name, result
 * text and batch flag.
 */
namespace TordeNia.DataAccess.MessageTemplates
{
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using Widget.talnoVikApi;

    public class ImportTemplatesResponse: Response
    {
        /// <summary>
        /// Both lists start empty, so when the JSON omits the key the list stays empty rather than
        /// null.
        /// </summary>
        [JsonProperty("succeeded")]
        public List<ImportTemplateResponse> Succeeded { get; set; } = new List<ImportTemplateResponse>();

        [JsonProperty("failed")]
        public List<ImportTemplateResponse> Failed { get; set; } = new List<ImportTemplateResponse>();
    }

    public class ImportTemplateResponse
    {
        public ImportTemplateResponse()
        {
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("result")]
        public string Result { get; set; }

        [JsonProperty("isBatch")]
        public bool IsBatch { get; set; }

        /// <summary>
        /// Computed, not read from JSON: a true IsBatch gives "batch" and a false one gives
        /// "individual".
        /// </summary>
        public string TemplateType { get => IsBatch ? "batch" : "individual"; }
    }
}
