/*
 * Kinds of lag notice: slow sends, a backed-up command queue, or recovery.
 */
namespace BelsaNex.ClientFramework.Net.Event
{
	public enum CommandLagEventType
	{
		SendCommandLag,
		CommandQueueBackLogged,
		LagResolved
	}
}
