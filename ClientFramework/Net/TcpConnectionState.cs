/*
 * Stages of a TCP connection, listed from Disconnected through Ready.
 */
namespace BelsaNex.ClientFramework.Net
{
	public enum TcpConnectionState
	{
		Disconnected,
		Authenticating,
		Connecting,
		Connected,
		LoginRequest,
		Ready
	}
}
