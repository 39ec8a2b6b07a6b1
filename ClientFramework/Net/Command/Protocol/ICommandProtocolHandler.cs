/*
 * Sends a NetCommandRequest over one transport and returns a bool result.
 */
namespace BelsaNex.ClientFramework.Net.Command.Protocol
{
	public interface ICommandProtocolHandler
	{
		bool Send(NetCommandRequest request);
	}
}
