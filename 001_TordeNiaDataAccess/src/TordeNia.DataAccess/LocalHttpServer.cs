/*
 * Listens on an IPv4 address and port, accepts one TCP connection, reads its request and raises
 * DataRecieved with the parsed method, path and query. The handler answers through SendData or
 * FileResponse, which write to the connection that OpenSocket accepted, so OpenSocket must have
 * accepted a client first. If binding or listening fails, the listener is closed and no event is
 * raised.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace TordeNia.DataAccess.Http
{
    public class LocalHttpServer
    {
        public event EventHandler<HttpRequestData> DataRecieved;

        Socket clientSocket;
        Socket serverSocket;

        public LocalHttpServer()
        {
        }

        public async void OpenSocket(string ipAddress, int port)
        {
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                var _ipAddress = System.Net.IPAddress.Parse(ipAddress);
                serverSocket.Bind(new System.Net.IPEndPoint(_ipAddress, port));
                serverSocket.Listen(20);
            }
            catch (Exception)
            {
                serverSocket.Close();
                return;
            }

            // Socket errors while accepting or receiving are swallowed, so the event is simply not
            // raised.
            try
            {
                clientSocket = await serverSocket.AcceptAsync();

                var bytes = new byte[10240];
                // A single Receive reads at most 10240 bytes, so only the start of a longer
                // request is parsed.
                var receivedBytes = clientSocket.Receive(bytes);
                var requestData = Encoding.UTF8.GetString(bytes, 0, receivedBytes);
                var data = ParseRequestData(requestData);
                this.DataRecieved.Invoke(this, data);
            }
            catch (SocketException)
            {
            }
        }

        private HttpRequestData ParseRequestData(string requestData)
        {
            HttpRequestData data = new HttpRequestData();

            // For "GET /done?a=1 HTTP/1.1" the groups are GET, /done and ?a=1; the query keeps its
            // leading question mark.
            var regex = new Regex(@"(GET|POST)\s+([^\s?]+)(\?[^\s]*)?", RegexOptions.IgnoreCase); var match = regex.Match(requestData);
            data.Method = GetMatchGroup(1);
            data.Path = GetMatchGroup(2);
            data.Query = GetMatchGroup(3);

            return data;

            // Returns an empty string when a group is absent, such as group 3 for a path with no
            // query.
            string GetMatchGroup(int index)
            {
                if (match != null && match.Groups != null && match.Groups.Count > index)
                {
                    var group = match.Groups[index];
                    if (group != null)
                    {
                        return group.Value;
                    }
                }
                return "";
            }
        }

        public async void SendData(string httpResponse)
        {
            var bytes = Encoding.UTF8.GetBytes(httpResponse);
            clientSocket.Send(bytes);
            // Shutdown and close end the exchange after this single send, which matches the
            // Connection: close header that FileResponse sends.
            clientSocket.Shutdown(SocketShutdown.Both);
            clientSocket.Close();
        }

        /// <summary>Answers the waiting request with this HTML page.</summary>
        public string FileResponse
        {
            set => SendData("HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nConnection: close\r\n\r\n" + value);
        }

        /// <summary>
        /// Errors from closing the listener are ignored, including the null case when OpenSocket
        /// was never called.
        /// </summary>
        public async void Close()
        {
            try
            {
                serverSocket.Close();
            }
            catch (Exception)
            {
            }
        }
    }

    public class HttpRequestData
    {
        public string Method { get; set; }
        public string Path { get; set; }
        public string Query { get; set; }
    }
}
