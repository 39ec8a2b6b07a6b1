/*
 * Produces the display name and description text for a given ITimer.
 */
namespace BelsaNex.ClientFramework.Time
{
	public interface ITimerDescription
	{
		string GetTimerActionName(ITimer timer);
		string GetTimerActionDescription(ITimer timer);
	}
}
