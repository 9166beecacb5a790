/*
 * Sends typed requests to a SystmOne integration server over one persistent TCP connection,
 * exchanging XML-serialised request and response envelopes. Every send path and SetServer take the
 * same lock, so only one request at a time uses the shared TcpClient and the throttle timestamp.
 * SendRequestToTCP sends GetPatientRecord calls through a throttle that keeps them at least 3.5
 * seconds apart, and sends all other functions straight to SendRequestImmediately. That method
 * writes the request and reads back one XML response element. On any failure it drops the
 * connection, so GetNetworkStream opens a new one on the next call.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using TordeNia.Common;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.TargetSystems.SystmOne.Request;
using TordeNia.Widget.TargetSystems.SystmOne.Response;
using System.Threading.Tasks;

namespace TordeNia.Widget.TargetSystems.SystmOne
{
    public class SystmOneClient : ISystmOneClient
    {
        private readonly ITimeProvider _timeProvider;
        private readonly IBuddyLogger _logger;
        /// <summary>
        /// Created lazily by GetNetworkStream and set to null after a failed exchange or a server
        /// change, so the next request reconnects.
        /// </summary>
        private TcpClient _tcpClient;
        /// <summary>
        /// Starts at MinValue so the first GetPatientRecord call never waits; only
        /// SendRequestWithDelay reads or updates it, always under _requestLock.
        /// </summary>
        private DateTime _lastGetPatientRecordRequestTime = DateTime.MinValue;
        private readonly object _requestLock = new object();
        private string _ipAddress = "systmone-integration.example";
        private int _port = Constants.SERVER_PORT;

        public SystmOneClient(ITimeProvider timeProvider, IBuddyLoggerFactory loggerFactory)
        {
            _timeProvider = timeProvider;
            _logger = loggerFactory.GetLoggerFor<SystmOneClient>();
        }

        /// <summary>
        /// Applied in milliseconds as the network stream's ReadTimeout, so a stalled server makes
        /// the read throw and the connection is discarded.
        /// </summary>
        private static readonly int RequestTimeout = 380000;
        private static readonly TimeSpan GetPatientRecordInterval = TimeSpan.FromMilliseconds(3500);

        public ClientIntegrationResponse<TResponse> SendRequest<TFunctionParameters, TResponse>(ClientIntegrationRequest<TFunctionParameters> request)
            where TFunctionParameters : FunctionParameters where TResponse : Response.Response
        {
            // The lock is held for the whole exchange so request and response pairs never
            // interleave on the shared stream; the throttle sleep also runs inside it, so other
            // callers wait through it too.
            lock (_requestLock)
            {
                try
                {
                    return SendRequestToTCP<TFunctionParameters, TResponse>(request);
                }
				catch (Exception ex)
                {
                    // Logs the full original exception, then throws a SystmOneException with a
                    // generic message, so callers only ever see that type from here.
                    _logger.Error(ex, ex.GetFullMessage(), "Error thrown by SystmOneClient.SendRequestToTCPAsync.");
                    throw new SystmOneException($"Error running call.");
                }
            }
        }

        public ClientIntegrationResponse<TResponse> TrySendRequest<TFunctionParameters, TResponse>(ClientIntegrationRequest<TFunctionParameters> request, out Exception exception)
            where TFunctionParameters : FunctionParameters where TResponse : Response.Response
        {
            exception = null;

            lock (_requestLock)
            {
                try
                {
                    return SendRequestToTCP<TFunctionParameters, TResponse>(request);
                }
                catch (Exception ex)
                {
                    // Non-throwing variant: a failure comes back through the out parameter with a
                    // null result, and nothing is logged here.
                    exception = ex;
                    return null;
                }
            }
        }

		public async Task<ClientIntegrationResponse<TResponse>> SendRequestAsync<TFunctionParameters, TResponse>(ClientIntegrationRequest<TFunctionParameters> request)
			where TFunctionParameters : FunctionParameters where TResponse : Response.Response
		{
			// Runs the blocking, lock-holding SendRequest on a pool thread; its SystmOneException
			// surfaces when the task is awaited.
			return await Task.Run(() => SendRequest<TFunctionParameters, TResponse>(request));
		}

		private ClientIntegrationResponse<TResponse> SendRequestToTCP<TFunctionParameters, TResponse>(ClientIntegrationRequest<TFunctionParameters> request)
            where TFunctionParameters : FunctionParameters where TResponse : Response.Response
        {
            var isGetPatientRecord = request.Function == SystmOneFunctions.GetPatientRecord;

            return isGetPatientRecord
                ? SendRequestWithDelay<TFunctionParameters, TResponse>(request)
                : SendRequestImmediately<TFunctionParameters, TResponse>(request);
        }

        private ClientIntegrationResponse<TResponse> SendRequestWithDelay<TFunctionParameters, TResponse>(ClientIntegrationRequest<TFunctionParameters> request)
            where TFunctionParameters : FunctionParameters where TResponse : Response.Response
        {
            var now = _timeProvider.Now;
            var elapsed = now - _lastGetPatientRecordRequestTime;

            // Example: if the last GetPatientRecord finished 1 s ago, remaining is 2.5 s and the
            // thread sleeps that long; after 4 s remaining is negative and the request goes at
            // once.
            var remaining = GetPatientRecordInterval - elapsed;
            if (remaining.TotalMilliseconds > 0)
                Thread.Sleep(remaining);

            var response = SendRequestImmediately<TFunctionParameters, TResponse>(request);

            // Stamped after the response arrives, so the interval runs from the end of one call to
            // the start of the next; a call that throws never reaches this line and leaves the old
            // stamp.
            _lastGetPatientRecordRequestTime = _timeProvider.Now;

            return response;
        }

        private ClientIntegrationResponse<TResponse> SendRequestImmediately<TFunctionParameters, TResponse>(ClientIntegrationRequest<TFunctionParameters> request) where TFunctionParameters : FunctionParameters where TResponse : Response.Response
        {
            var serialiser = new XmlSerializer(typeof(ClientIntegrationRequest<TFunctionParameters>));

            try
            {
                //serialise request 
                using (var stringWriter = new StringWriter())
                {   
                    serialiser.Serialize(stringWriter, request);
                    var requestData = stringWriter.ToString();

                    // The end-of-transaction marker is appended to the XML text and sent in the
                    // same UTF-8 buffer.
                    var data = Encoding.UTF8.GetBytes(requestData + Constants.SYSTEM_ONE_END_OF_TRANSACTION_STRING);

                    var ns = GetNetworkStream();

                    ns.Write(data, 0, data.Length); // Send the request

                    using (var xmlReader = System.Xml.XmlReader.Create(ns))
                    {
                        xmlReader.MoveToContent();
	                    // ReadSubtree limits deserialisation to the first root element, so the
	                    // response is read without waiting for the server to close the connection.
	                    using (var subtreeReader = xmlReader.ReadSubtree())
	                    {
		                    var response = (ClientIntegrationResponse<TResponse>)new XmlSerializer(typeof(ClientIntegrationResponse<TResponse>)).Deserialize(subtreeReader);
		                    return response;
	                    }
                    }
                }
            }
            catch (Exception ex)
            {
                // Discards the connection after any serialisation, network or parse error, because
                // the stream may hold part of an exchange.
                _tcpClient?.Close();
                _tcpClient = null;
                throw ex;
            }
        }

        private Stream GetNetworkStream()
        {
            if (_tcpClient == null)
            {
                _tcpClient = CreateTcpClient();
            }
            else if (!_tcpClient.Connected)
            {
                _logger.Warn("Stale connection shut down and reopening.", "SystmOneClient.GetNetworkStream");
                _tcpClient.Close();
                _tcpClient = CreateTcpClient();
            }
            var networkStream = _tcpClient.GetStream();
            networkStream.ReadTimeout = RequestTimeout;
            return networkStream;
        }

        private TcpClient CreateTcpClient()
        {
            return new TcpClient(_ipAddress, _port);
        }

        public void SetServer(string ipAddress, int port)
        {
            lock (_requestLock)
            {
                // A null or empty address and a non-positive port keep the current values. In
                // every case the connection is closed, so the next request connects afresh.
                _ipAddress = string.IsNullOrEmpty(ipAddress) ? _ipAddress : ipAddress;
                _port = port > 0 ? port : _port;
                _tcpClient?.Close();
                _tcpClient = null;
            }
        }

        public void Dispose()
        {
            // Closes any open connection without taking the request lock.
            _tcpClient?.Close();
        }
    }
}
