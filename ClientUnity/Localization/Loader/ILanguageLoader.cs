namespace BelsaNex.ClientUnity.Localization.Loader
{
	/// <summary>
	/// Loads the language file a request names, sets it on the request with
	/// SetExistingLanguageFile and moves the request to Loaded or Failed. The game hands it in
	/// through LanguageContext.LanguageLoader.
	/// </summary>
	public interface ILanguageLoader
	{
		void LoadLanguage(LanguageLoadRequest request);

		/// <summary>
		/// Returns at once; the state change reports the outcome later.
		/// </summary>
		void LoadLanguageAsync(LanguageLoadRequest request);
	}
}
