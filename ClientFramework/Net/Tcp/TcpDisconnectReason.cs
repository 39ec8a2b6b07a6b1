/*
 * Reasons a TCP connection ended, ranging from errors and desyncs to timeouts.
 */
namespace BelsaNex.ClientFramework.Net.Tcp
{
	public enum TcpDisconnectReason
	{
		Error,
		Desync,
		UnableToConnect,
		ConnectionDropped,
		ConnectionDisabled,
		TimeOut
	}
}
