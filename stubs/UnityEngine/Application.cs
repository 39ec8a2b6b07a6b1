// Stand-in for the Unity engine: only what the client code calls. The system language, taken from
// the current UI culture.

using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Facts about the running application.
	/// </summary>
	public static class Application
	{
		/// <summary>
		/// The language of <see cref="CultureInfo.CurrentUICulture"/>, worked out on each read from
		/// the first two words of its neutral culture's English name, else the first word (so
		/// "Chinese (Simplified)" is ChineseSimplified); Unknown for the invariant culture or when no
		/// member matches.
		/// </summary>
		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo culture = CultureInfo.CurrentUICulture;
				if (culture.Equals(CultureInfo.InvariantCulture))
				{
					return SystemLanguage.Unknown;
				}
				while (!culture.IsNeutralCulture && !culture.Parent.Equals(CultureInfo.InvariantCulture))
				{
					culture = culture.Parent;
				}
				string[] words = culture.EnglishName.Split(new char[] { ' ', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
				SystemLanguage language;
				if (words.Length > 1 && Enum.TryParse(words[0] + words[1], out language))
				{
					return language;
				}
				if (words.Length > 0 && Enum.TryParse(words[0], out language))
				{
					return language;
				}
				return SystemLanguage.Unknown;
			}
		}
	}

	/// <summary>
	/// The languages the engine tells apart.
	/// </summary>
	public enum SystemLanguage
	{
		Afrikaans,
		Arabic,
		Basque,
		Belarusian,
		Bulgarian,
		Catalan,
		Chinese,
		Czech,
		Danish,
		Dutch,
		English,
		Estonian,
		Faroese,
		Finnish,
		French,
		German,
		Greek,
		Hebrew,
		Icelandic,
		Indonesian,
		Italian,
		Japanese,
		Korean,
		Latvian,
		Lithuanian,
		Norwegian,
		Polish,
		Portuguese,
		Romanian,
		Russian,
		SerboCroatian,
		Slovak,
		Slovenian,
		Spanish,
		Swedish,
		Thai,
		Turkish,
		Ukrainian,
		Vietnamese,
		ChineseSimplified,
		ChineseTraditional,
		Unknown,
		Hungarian
	}
}
