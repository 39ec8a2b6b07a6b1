/*
 * Carries a command request and the protocol it goes with to event handlers; both are fixed at
 * construction and read as fields.
 */
using System;
using BelsaNex.ClientFramework.Net.Command;

namespace BelsaNex.ClientFramework.Net.Event
{
    public class NetRequestEventArgs : EventArgs
    {
        public readonly NetCommandRequest request;
        public readonly NetCommandProtocol protocol;

        public NetRequestEventArgs(NetCommandRequest request, NetCommandProtocol protocol)
        {
            this.request = request;
            this.protocol = protocol;
        }
    }
}
