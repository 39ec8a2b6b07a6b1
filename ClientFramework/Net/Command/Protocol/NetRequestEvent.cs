/*
 * Callback signature for handlers that take a NetCommandRequest and return nothing.
 */
namespace BelsaNex.ClientFramework.Net.Command.Protocol
{
	public delegate void NetRequestEvent(NetCommandRequest request);
}
