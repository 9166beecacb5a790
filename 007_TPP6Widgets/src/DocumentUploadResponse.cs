/*
 * Holds an upload's outcome: a call result, the response text and any error message.
 */
using TordeNia.Common;
using Newtonsoft.Json;

namespace TordeNia.Widget.TargetSystems.SystmOne
{
    public class DocumentUploadResponse
    {
        public CALL_RESULT callresult { get; set; }
        public string Response { get; set; }
        public string ErrorMessage { get; set; }
    }
}
