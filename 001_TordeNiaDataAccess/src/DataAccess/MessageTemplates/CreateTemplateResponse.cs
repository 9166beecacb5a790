/*
 * Holds the id returned when a template is created, read from the JSON "id" field.
 */
namespace TordeNia.DataAccess.MessageTemplates
{
    using Newtonsoft.Json;
    using Widget.talnoVikApi;

    public class CreateTemplateResponse: Response
    {
        public CreateTemplateResponse()
        {
        }

        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
