/*
 * Hands the NetworkStream of a TCP connection to the handlers of the connect event.
 */
using System;
using System.Net.Sockets;

namespace BelsaNex.ClientFramework.Net.Event
{
    public class TcpConnectedEventArgs : EventArgs
    {
        public readonly NetworkStream networkStream;

        public TcpConnectedEventArgs(NetworkStream networkStream)
        {
            this.networkStream = networkStream;
        }
    }
}
