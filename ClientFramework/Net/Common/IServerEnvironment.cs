/*
 * Describes the target server: its type, network destination, client version and asset bundle
 * extension.
 */
namespace BelsaNex.ClientFramework.Net.Common
{
	public interface IServerEnvironment
	{
		ServerType GetServerType(); 
		string GetNetworkDestination();
		string GetAssetBundleExtension();
		bool IsDevEnvironment();
		string GetClientVersion();
	}
}
