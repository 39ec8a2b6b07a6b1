/*
 * Outcome of an HTTP exchange: success, error, cancellation or timeout.
 */
namespace BelsaNex.ClientFramework.Net.Http.Common
{
	public enum NetworkResult
	{
		Success,
		Error,
		Cancelled,
        TimedOut
	}
}
