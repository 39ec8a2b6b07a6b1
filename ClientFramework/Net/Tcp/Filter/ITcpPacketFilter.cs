/*
 * Receives raw packet data together with its TcpPacketHandler, and exposes a PacketReceived event
 * that others can subscribe to.
 */
using System;
using BelsaNex.ClientFramework.Net.Tcp.Packet;

namespace BelsaNex.ClientFramework.Net.Tcp.Filter
{
	public interface ITcpPacketFilter
	{
		event EventHandler PacketReceived;
		void ReceivePacket(TcpPacketHandler handler, object data);
	}
}
