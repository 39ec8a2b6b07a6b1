namespace BelsaNex.ClientUnity.Common
{
	/// <summary>
	/// A language key and the text shown while no translation is found for it.
	/// </summary>
	public class TranslationEntry
	{
		public string name;
		public string defaultValue;

		public TranslationEntry(string name, string defaultValue)
		{
			this.name = name;
			this.defaultValue = defaultValue;
		}
	}
}
