/*
 * Adds a list of campaign templates to the base Response with its status code and error message.
 */
using TordeNia.Widget.MessageTemplates;
using System.Collections.Generic;

namespace TordeNia.Widget.talnoVikApi
{
    public class GetCampaignTemplatesResponse : Response
    {
        public List<CampaignTemplate> templates { get;set;}
    }
}
