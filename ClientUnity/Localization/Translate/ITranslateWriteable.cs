using BelsaNex.ClientUnity.Common;

namespace BelsaNex.ClientUnity.Localization.Translate
{
	/// <summary>
	/// Something that shows a translated text, named by its translation entry.
	/// </summary>
	public interface ITranslateWriteable
	{
		TranslationEntry TranslateName { get; }
	}
}
