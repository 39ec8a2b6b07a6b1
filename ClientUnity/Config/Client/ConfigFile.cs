namespace BelsaNex.ClientUnity.Config.Client
{
	/// <summary>
	/// The client's saved settings.
	/// </summary>
	public class ConfigFile
	{
		/// <summary>
		/// The language code the player chose, e.g. "de-DE"; null until one is chosen.
		/// </summary>
		public string Language { get; set; }
	}
}
