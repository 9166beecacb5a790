/*
 * Same shape as GetPatientResult, but carries the slimmer clsPatientV2 with the error message and
 * HTTP status code.
 */
using System.Net;
using TordeNia.Widget.Patient;

namespace TordeNia.Widget.talnoVikApi
{
    public class GetPatientV2Result
    {
        public clsPatientV2 Patient { get; set; }

        public string ErrorMessage { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }
}
