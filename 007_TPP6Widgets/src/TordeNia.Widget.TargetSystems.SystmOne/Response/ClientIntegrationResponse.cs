/*
 * Maps the clinical system's XML reply envelope: header strings plus one Response payload whose
 * class the caller picks through the type argument.
 */
using System.Xml.Serialization;

namespace TordeNia.Widget.TargetSystems.SystmOne.Response
{
    /// <summary>
    /// Envelope returned by the clinical system for every request
    /// </summary>
    /// <typeparam name="TResponse"></typeparam>
    [XmlRoot(ElementName = "ClientIntegrationResponse")]
    public class ClientIntegrationResponse<TResponse> where TResponse : Response
    {
        public string APIKey { get; set; }

        public string DeviceID { get; set; }

        public string DeviceVersion { get; set; }

        public string RequestUID { get; set; }

        public string Function { get; set; }

        public string FunctionVersion { get; set; }

        /// <summary>
        /// Read from a Response element; every payload type inherits the error fields.
        /// </summary>
        public TResponse Response { get; set; }
    }
}
