/*
 * A public string-keyed dictionary of GetCodedTermsResponse objects; nothing here evicts or limits
 * entries.
 */
using TordeNia.DataAccess.ReferenceData;
using System.Collections.Generic;

namespace TordeNia.Widget.MessageTemplates
{
    public class AdditionalCodeSelectionCache
    {
        public Dictionary<string, GetCodedTermsResponse> ResponseCache
            = new Dictionary<string, GetCodedTermsResponse>();
    }
}
