/*
 * Deployment tier that a server environment reports: Dev, Staging or Live.
 */
namespace BelsaNex.ClientFramework.Net.Common
{
	public enum ServerType
	{
		Dev,
		Staging,
		Live
	}
}
