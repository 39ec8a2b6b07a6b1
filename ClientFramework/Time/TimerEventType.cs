/*
 * Marks whether a timer notification concerns an added or a removed timer.
 */
namespace BelsaNex.ClientFramework.Time
{
	public enum TimerEventType
	{
		TimerAdded,
		TimerRemoved
	}
}
