/*
 * Declares the byte-level TCP client operations the model uses: connecting to a host and port with
 * an address family that is also returned, timeouts, reading, writing, flushing, clearing buffered
 * input and disconnecting.
 */
using System.Net.Sockets;
namespace DraviNor.Model
{
    internal interface ITcpClient
    {
        int ConnectionTimeout { get; set; }
        int ReceiveTimeout { get; set; }
        int Available { get; }
        int SendTimeout { get; set; }
        void ClearReadBuffer();
        AddressFamily Connect(string host, int port, AddressFamily addressFamily);
        void Disconnect();
        void Write(byte[] data, int idx, int len);
        void Flush();
        void Read(byte[] buffer, int idx, int len);
        void WriteByte(byte data);
    }
}
