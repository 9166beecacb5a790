// Stand-in for the SimpleTCP library's client: writes a line ended by the delimiter and takes the first data that comes back as the reply.
using System;
using System.Net.Sockets;
using System.Text;

namespace SimpleTCP
{
    public class SimpleTcpClient : IDisposable
    {
        private const int ReadBufferSize = 64 * 1024;

        public SimpleTcpClient()
        {
            StringEncoder = Encoding.UTF8;
            Delimiter = 0x13;
        }

        /// <summary>The encoding of the lines written and the replies read.</summary>
        public Encoding StringEncoder { get; set; }

        /// <summary>The byte that ends each line written.</summary>
        public byte Delimiter { get; set; }

        public TcpClient TcpClient { get; private set; }

        public SimpleTcpClient Connect(string hostNameOrIpAddress, int port)
        {
            TcpClient = new TcpClient();
            TcpClient.Connect(hostNameOrIpAddress, port);
            return this;
        }

        /// <summary>
        /// Writes <paramref name="data"/> and the delimiter, and returns the first data that arrives after it, or null
        /// when none arrives within <paramref name="timeout"/>.
        /// </summary>
        public Message WriteLineAndGetReply(string data, TimeSpan timeout)
        {
            var stream = TcpClient.GetStream();
            var line = StringEncoder.GetBytes(data + StringEncoder.GetString(new[] { Delimiter }));
            stream.Write(line, 0, line.Length);

            var buffer = new byte[ReadBufferSize];
            var read = stream.ReadAsync(buffer, 0, buffer.Length);
            if (!read.Wait(timeout) || read.Result == 0)
            {
                return null;
            }

            return new Message(StringEncoder.GetString(buffer, 0, read.Result));
        }

        public void Disconnect()
        {
            TcpClient?.Close();
            TcpClient = null;
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
