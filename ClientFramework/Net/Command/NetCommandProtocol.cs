/*
 * Transport choice for network commands: a TCP connection or HTTP requests.
 */
namespace BelsaNex.ClientFramework.Net.Command
{
	public enum NetCommandProtocol
	{
		Tcp,
		Http
	}
}
