/*
 * Payload kinds a TCP packet can carry: binary, text, ping or JSON.
 */
namespace BelsaNex.ClientFramework.Net.Tcp.Packet
{
	public enum TcpPacketType
	{
		Binary,
		Text,
		Ping,
		Json
	}
}
