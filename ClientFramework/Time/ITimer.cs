/*
 * A timer checked against server time in seconds that reports completion and alliance-help
 * eligibility.
 */
namespace BelsaNex.ClientFramework.Time
{
	public interface ITimer
	{
		void CheckComplete(long serverTimeSeconds);
		bool IsAllianceHelpAllowed();
		bool IsCompleted();
	}
}
