/*
 * Reports whether the peer is still connected: a readable socket with zero bytes available means
 * the remote side closed, and a SocketException counts as disconnected.
 */
using System.Net.Sockets;

namespace db_client_new
{
    static class SocketExtensions
    {
        public static bool IsConnected(this Socket socket)
        {
            try
            {
                return !(socket.Poll(1, SelectMode.SelectRead) && socket.Available == 0);
            }
            catch (SocketException) { return false; }
        }
    }
}
