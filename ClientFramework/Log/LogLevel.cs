/*
 * Severity thresholds whose implicit values run from 0 for All to 6 for None.
 */
namespace BelsaNex.ClientFramework.Log
{
	public enum LogLevel
	{
		All,
		Debug,
		Message,
		Warning,
		Error,
		Exception,
		None
	}
}
