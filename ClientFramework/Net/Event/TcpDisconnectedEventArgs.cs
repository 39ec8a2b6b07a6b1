/*
 * Carries the TcpConnection that ended and the TcpDisconnectReason for it, both fixed at
 * construction, to the handlers of a disconnect.
 */
using System;
using BelsaNex.ClientFramework.Net.Tcp;

namespace BelsaNex.ClientFramework.Net.Event
{
    public class TcpDisconnectedEventArgs : EventArgs
    {
        public readonly TcpConnection connection;
        public readonly TcpDisconnectReason reason;

        public TcpDisconnectedEventArgs(TcpConnection connection, TcpDisconnectReason reason)
        {
            this.connection = connection;
            this.reason = reason;
        }
    }
}
