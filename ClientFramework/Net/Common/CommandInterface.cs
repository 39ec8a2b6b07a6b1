namespace BelsaNex.ClientFramework.Net.Common
{
	/// <summary>
	/// Path prefixes of the server's command groups.
	/// </summary>
	public static class CommandInterface
	{
		public const string Auth = "auth/";
		public const string Event = "event/";
	}
}
