/*
 * Patient data holder that pairs demographics and identity objects with a call result.
 */
using TordeNia.Common;
using TordeNia.Widget.TargetSystems.SystmOne.Response;
using Newtonsoft.Json;

namespace TordeNia.Widget.TargetSystems.SystmOne
{
    public class GetPatientDataResponse
    {
        [JsonProperty("Demographics")]
        public Demographics demographics { get; set; }
        [JsonProperty("Identity")]
        public Identity identity { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so Json.NET binds it by its own name, callresult.
        /// </summary>
        public CALL_RESULT callresult { get; set; }
    }
}
