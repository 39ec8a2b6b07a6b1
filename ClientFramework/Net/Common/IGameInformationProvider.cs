/*
 * Supplies client identity, locale, platform, user agent, login key and storage path details,
 * along with the active server environment.
 */
namespace BelsaNex.ClientFramework.Net.Common
{
	public interface IGameInformationProvider
	{
		string GetUserLanguageCode();
		string GetPlatform();
		string GetSwrveId();
		string GetDeviceUid();
		string GetUserAgent();
		string GetLoginKey();
		string GetDataStorePath(string fileName);
		IServerEnvironment GetServerEnvironment();
	}
}
