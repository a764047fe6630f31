using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace DraviNor.Model
{
    /// <summary>
    /// ITcpClient over a plain TCP socket. Timeouts are in milliseconds (0 = none). Read fills
    /// the whole range or throws IOException, and Connect throws TcpConnectException.
    /// </summary>
    internal class SocketTcpClient : ITcpClient
    {
        private TcpClient client;
        private NetworkStream stream;
        private int receiveTimeout;
        private int sendTimeout;

        public int ConnectionTimeout { get; set; } = 10000;

        public int ReceiveTimeout
        {
            get => receiveTimeout;
            set { receiveTimeout = value; if (client != null) client.ReceiveTimeout = value; }
        }

        public int SendTimeout
        {
            get => sendTimeout;
            set { sendTimeout = value; if (client != null) client.SendTimeout = value; }
        }

        public int Available => client?.Available ?? 0;

        public void ClearReadBuffer()
        {
            byte[] buffer = new byte[1024];
            while (Available > 0)
            {
                stream.Read(buffer, 0, Math.Min(buffer.Length, Available));
            }
        }

        /// <summary>
        /// Tries the host's addresses of the given family first, then the others.
        /// </summary>
        public AddressFamily Connect(string host, int port, AddressFamily addressFamily)
        {
            Disconnect();
            Exception last = null;
            try
            {
                var addresses = Dns.GetHostAddresses(host).OrderBy(a => a.AddressFamily == addressFamily ? 0 : 1);
                foreach (var address in addresses)
                {
                    var c = new TcpClient(address.AddressFamily);
                    try
                    {
                        if (!c.ConnectAsync(address, port).Wait(ConnectionTimeout > 0 ? ConnectionTimeout : -1))
                        {
                            throw new TimeoutException("Connection to " + host + ":" + port + " timed out");
                        }
                        c.NoDelay = true;
                        c.ReceiveTimeout = receiveTimeout;
                        c.SendTimeout = sendTimeout;
                        client = c;
                        stream = c.GetStream();
                        return address.AddressFamily;
                    }
                    catch (Exception e)
                    {
                        c.Dispose();
                        last = e is AggregateException ? e.InnerException : e;
                    }
                }
            }
            catch (Exception e)
            {
                last = e;
            }
            throw new TcpConnectException("Cannot connect to " + host + ":" + port + (last != null ? ": " + last.Message : ""), last);
        }

        public void Disconnect()
        {
            var c = client;
            client = null;
            stream = null;
            c?.Dispose();
        }

        public void Write(byte[] data, int idx, int len)
        {
            Stream().Write(data, idx, len);
        }

        public void WriteByte(byte data)
        {
            Stream().WriteByte(data);
        }

        public void Flush()
        {
            Stream().Flush();
        }

        public void Read(byte[] buffer, int idx, int len)
        {
            var s = Stream();
            while (len > 0)
            {
                int n = s.Read(buffer, idx, len);
                if (n <= 0)
                {
                    throw new IOException("Connection closed by the remote side");
                }
                idx += n;
                len -= n;
            }
        }

        private NetworkStream Stream()
        {
            return stream ?? throw new IOException("Not connected");
        }
    }
}
