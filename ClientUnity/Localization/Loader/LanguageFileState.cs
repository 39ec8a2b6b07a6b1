namespace BelsaNex.ClientUnity.Localization.Loader
{
	/// <summary>
	/// Where a load request stands. None is the state of a request not yet started.
	/// </summary>
	public enum LanguageFileState
	{
		None,
		Loading,
		Loaded,
		Failed,
		Cancelled
	}
}
