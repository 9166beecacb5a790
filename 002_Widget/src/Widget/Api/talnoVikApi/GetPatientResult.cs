/*
 * Bundles a clsPatient, an error message string and an HTTP status code into one result.
 */
using System.Net;
using TordeNia.Widget.Patient;

namespace TordeNia.Widget.talnoVikApi
{
    public class GetPatientResult
    {
        public clsPatient Patient { get; set; }

        public string ErrorMessage { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }
}
