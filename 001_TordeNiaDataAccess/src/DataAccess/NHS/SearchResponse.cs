/*
 * Result of NHSConditionsRepository.SearchConditions: the matched conditions, plus the status code
 * that method sets on the Response base.
 */
using System.Collections.Generic;
using TordeNia.Widget.talnoVikApi;

namespace TordeNia.DataAccess.NHS
{
    public class SearchResponse: Response
    {
        public SearchResponse()
        {
        }

        public string Token { get; set; }
        public List<Condition> Conditions { get; set; }
        public string guid { get; set; }
        public bool valid { get; set; }
    }
}
