/*
 * Declares the contract for sending typed requests to SystmOne's client integration service and
 * the result codes it can report. Each request pairs a FunctionParameters type with a Response
 * type, and the interface offers synchronous, asynchronous and out-exception forms.
 */
using TordeNia.Widget.TargetSystems.SystmOne.Request;
using TordeNia.Widget.TargetSystems.SystmOne.Response;
using System;
using System.Threading.Tasks;

namespace TordeNia.Widget.TargetSystems.SystmOne
{
    public interface ISystmOneClient
    {

        /// <summary>
        /// Callers must name both type arguments explicitly, since TResponse appears only in the
        /// return type and cannot be inferred from the argument.
        /// </summary>
        ClientIntegrationResponse<TResponse> SendRequest<TFunctionParameters, TResponse>(ClientIntegrationRequest<TFunctionParameters> request)
            where TFunctionParameters : FunctionParameters
            where TResponse : Response.Response;
        Task<ClientIntegrationResponse<TResponse>> SendRequestAsync<TFunctionParameters, TResponse>(ClientIntegrationRequest<TFunctionParameters> request)
            where TFunctionParameters : FunctionParameters
            where TResponse : Response.Response;


        /// <summary>
        /// Unlike SendRequest, this form hands back an Exception through its out parameter
        /// alongside the response.
        /// </summary>
        ClientIntegrationResponse<TResponse> TrySendRequest<TFunctionParameters, TResponse>(ClientIntegrationRequest<TFunctionParameters> request, out Exception exception)
            where TFunctionParameters : FunctionParameters
                    where TResponse : Response.Response;

        /// <summary>The address and port of SystmOne's client integration service</summary>
        void SetServer(string ipAddress, int port);
    }
    /// <summary>
    /// Negative values mark an error or a failed connection, and positive values mark the other
    /// outcomes.
    /// </summary>
    public enum SYSTM_ONE_RESULT
    {
        ERROR = -1,
        FAILED_TO_CONNECT = -2,
        SUCCESS = 1,
        PSEUDONUMBER_RETURNED = 2,
        NO_PATIENT_LOADED = 3,
        SYSTEM_ONE_LOCKED = 4
    }
}
