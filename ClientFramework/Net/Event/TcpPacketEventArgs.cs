using System;
using BelsaNex.ClientFramework.Net.Tcp.Packet;

namespace BelsaNex.ClientFramework.Net.Event
{
    public class TcpPacketEventArgs : EventArgs
    {
        public readonly TcpPacket Packet;

        /// <summary>
        /// The packet as a text packet, or null for a binary one.
        /// </summary>
        public TcpTextPacket TextPacket { get { return Packet as TcpTextPacket; } }

        public TcpPacketEventArgs(TcpPacket packet)
        {
            Packet = packet;
        }
    }
}
