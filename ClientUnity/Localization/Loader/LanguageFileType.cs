namespace BelsaNex.ClientUnity.Localization.Loader
{
	/// <summary>
	/// The three language files a client holds: its own texts, the few needed before those load,
	/// and the server's texts.
	/// </summary>
	public enum LanguageFileType
	{
		Client,
		ClientInit,
		Server
	}
}
