using System;
using System.Text;
using UnityEngine;
using System.Globalization;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientUnity.Config.Client;
using System.Text.RegularExpressions;

namespace BelsaNex.ClientUnity.Localization
{
	/// <summary>
	/// A class that contains useful helper classes for <see cref="LanguageFile"/> classes.
	/// </summary>
	public static class LanguageUtils
	{
		/// <summary>
		/// Marks a string as a language key. LanguageFile stores only keys that start with it.
		/// </summary>
		public static readonly char LanguageStringIdentifier = '~';

		public static readonly string GuiLanguagePrefix = "gui_";
		public static readonly string ScriptLanguagePrefix = "script_";
		public static readonly string InitLanguagePrefix = "init_";

		public static readonly string ClientFilenamePrefix = "client_";

		/// <summary>
		/// Exactly two lowercase letters, a hyphen, two uppercase letters. "en-US" passes; "en-us"
		/// and "en" fail.
		/// </summary>
		private static readonly string LanguageRegex = @"^[a-z]{2}\-[A-Z]{2}$";
		/// <summary>
		/// Optional leading "~", then lowercase letters, digits and underscores. "~gui_ok" and
		/// "gui_ok" pass; uppercase or spaces fail.
		/// </summary>
		private static readonly string LanguageEntryRegex = @"^" + LanguageStringIdentifier + "?[a-z0-9_]+$";

		/// <summary>
		/// Validates the language prefix or key.
		/// </summary>
		/// <returns><c>true</c>, if the prefix was valid, <c>false</c> otherwise.</returns>
		/// <param name="languageKey">The language key.</param>
		public static bool ValidateLanguagePrefix(string languageKey)
		{
			// Throws on null. LanguageFile.Add checks for null before calling.
			return languageKey.StartsWith(LanguageStringIdentifier);
		}

		/// <summary>
		/// Validates the name of the language key.
		/// <para/>
		/// For example, "script_einstein" is valid, as well as just "einstein".
		/// </summary>
		/// <returns><c>true</c>, if the key is valid, <c>false</c> otherwise.</returns>
		/// <param name="languageEntry">The language key.</param>
		/// <param name="validatePrefix">If set to <c>true</c> validates the language prefix.</param>
		public static bool ValidateLanguageEntry(string languageEntry, bool validatePrefix)
		{
			if (validatePrefix && !ValidateLanguagePrefix(languageEntry))
			{
				return false;
			}

			// Use Regex Matching - Highly unlikely to be called anywhere near a hotspot
			return Regex.IsMatch(languageEntry, LanguageEntryRegex);
		}

		/// <summary>
		/// Creates a language array by populating any format property with
		/// the index starting from 1.
		/// </summary>
		/// <returns>The language array.</returns>
		/// <param name="format">Format.</param>
		/// <param name="count">Count.</param>
		public static string[] CreateLanguageArray(string format, int count)
		{
			string[] arr = new string[count];

			// Only "{0}" is checked. Example: "~gui_tip_{0}" with count 3 gives "~gui_tip_1",
			// "~gui_tip_2", "~gui_tip_3". A negative count throws before this check.
			if (!format.Contains("{0}"))
			{
				throw new FormatException("Invalid format needs to have: {0} in the string");
			}

			for(int i = 0; i < arr.Length; i++)
			{
				arr[i] = String.Format(format, i + 1);
			}

			return arr;
		}

		/// <summary>
		/// Populates an existing array with a language format
		/// </summary>
		/// <param name="array">Array.</param>
		/// <param name="format">Format.</param>
		public static void PopulateLanguageArray(string[] array, string format)
		{
			// Same numbering from 1 as CreateLanguageArray, writing into the given array's length.
			if (!format.Contains("{0}"))
			{
				throw new FormatException("Invalid format needs to have: {0} in the string");
			}

			for (int i = 0; i < array.Length; i++)
			{
				array[i] = String.Format(format, i + 1);
			}
		}

		/// <summary>
		/// Converts any text into a tag which can be used for localization identification. Removes invalid characters.
		/// </summary>
		/// <param name="text">Text.</param>
		public static string ConvertToLanguageTag(string text)
		{
			// Letters are lowercased, hyphens and inner spaces become "_", a final colon becomes
			// "_colon", and everything else, digits included, is dropped. "Player Name:" gives
			// "player_name_colon"; "Level 2" gives "level".
			StringBuilder sb = new StringBuilder();

			for(int i = 0; i < text.Length; i++)
			{
				char character = text[i];

				if (character == '-')
				{
					sb.Append('_');
				}
				else if (Char.IsLetter(character))
				{
					sb.Append(Char.ToLower(character));
				}
				else if (character == ':')
				{
					// Colon is only kept when at the end of the string
					if (i > 0 && i == text.Length - 1)
					{
						sb.Append("_colon");
					}
				}
				else if (((i > 0 && i < text.Length - 1) && character == ' ') || character == '-')
				{
					sb.Append('_');
				}
			}

			string result = sb.ToString();

			// Only one trailing underscore is removed. "Hi !" gives "hi".
			if (result.EndsWith("_"))
			{
				result = result.Substring(0, result.Length - 1);
			}

			return result;
		}

		/// <summary>
		/// Strips the language prefix ("~")
		/// </summary>
		/// <returns>The language prefix.</returns>
		/// <param name="name">Name.</param>
		public static string StripLanguagePrefix(string name)
		{
			if (name == null)
			{
				return null;
			}
			
			// Removes one leading "~" only; an empty string is returned as is.
			if (name.Length > 0 && name[0] == LanguageStringIdentifier)
			{
				return name.Substring(1);
			}

			return name;
		}

		/// <summary>
		/// Validates the language code against the format: "ab-CD"
		/// </summary>
		/// <returns><c>true</c>, if language code was validated, <c>false</c> otherwise.</returns>
		/// <param name="languageCode">Language code.</param>
		public static bool ValidateLanguageCode(string languageCode)
		{
			if (languageCode == null)
			{
				return false;
			}

			return Regex.IsMatch(languageCode, LanguageRegex);
		}

		/// <summary>
		/// Gets the user language code or if the user hasn't saved
		/// their language setting it will revert back to the System Language
		/// </summary>
		/// <returns>The user language code.</returns>
		/// <param name="configFile">Config file.</param>
		public static string GetUserLanguageCode(ConfigFile configFile)
		{
			string result = null;

			if (configFile != null)
			{
				result = configFile.Language;
			}

			// A saved setting is used only if it passes ValidateLanguageCode; otherwise the system
			// language is detected.
			if (!ValidateLanguageCode(result))
			{
				return GetSystemLanguageCode();
			}

			return result;
		}

		/// <summary>
		/// Gets the System language code from Unity Application.systemLanguage,
		/// or from the current culture if that fails.
		/// Returns the default language code on failure.
		/// </summary>
		/// <returns>The system language code.</returns>
		public static string GetSystemLanguageCode()
		{
            string result = null;

            try
            {
                result = GetSystemLanguageCodeUnity();
            }
            catch(Exception)
            {
                // The culture name is used only when the Unity lookup throws, not when it returns
                // a code.
                result = CultureInfo.CurrentCulture.Name;
            }

			// An invalid code is replaced by the default language code, which is returned without
			// validation.
			if (!ValidateLanguageCode(result))
			{
				return LanguageContext.Instance.GetDefaultLanguageCode();
			}

			return result;
		}

		/// <summary>
		/// Gets the system language code using the Unity Application.systemLanguage property.
		/// Can be unreliable, but the only available way on Unity. (Can in rare situations return the wrong language
		/// or return undefined).
		/// </summary>
		/// <returns>The system language code unity.</returns>
		public static string GetSystemLanguageCodeUnity()
		{
			return GetSystemLanguageCodeUnity(Application.systemLanguage);
		}

		/// <summary>
		/// Gets the system language code unity.
		/// </summary>
		/// <returns>The system language code unity.</returns>
		public static string GetSystemLanguageCodeUnity(SystemLanguage systemLanguage)
		{
			switch (systemLanguage)
			{
				case SystemLanguage.Afrikaans:
					{
						return "af-ZA";
					}
				case SystemLanguage.Arabic:
					{
						return "ar-EG";
					}
				case SystemLanguage.Basque:
					{
						return "eu-ES";
					}
				case SystemLanguage.Belarusian:
					{
						return "be-BY";
					}
				case SystemLanguage.Bulgarian:
					{
						return "bg-BG";
					}
				case SystemLanguage.Catalan:
					{
						return "ca-ES";
					}
				// All Chinese variants map to the simplified "zh-CN".
				case SystemLanguage.ChineseSimplified:
				case SystemLanguage.Chinese:
				case SystemLanguage.ChineseTraditional:
					{
						return "zh-CN";
					}
				case SystemLanguage.Czech:
					{
						return "cs-CZ";
					}
				case SystemLanguage.Danish:
					{
						return "da-DK";
					}
				case SystemLanguage.Dutch:
					{
						return "nl-NL";
					}
				case SystemLanguage.English:
					{
						// English systems get the configured default code, which may be another
						// English variant. "en-US" is used only when no default is set.
						LanguageContext handler = LanguageContext.Instance;

						// Check for handler and return custom default language if applicable
						if (handler != null && handler.GetDefaultLanguageCode() != null)
						{
							return handler.GetDefaultLanguageCode();
						}

						return "en-US";
					}
				case SystemLanguage.Estonian:
					{
						return "et-EE";
					}
				case SystemLanguage.Faroese:
					{
						return "fo-FO";
					}
				case SystemLanguage.Finnish:
					{
						return "fi-FI";
					}
				case SystemLanguage.French:
					{
						return "fr-FR";
					}
				case SystemLanguage.German:
					{
						return "de-DE";
					}
				case SystemLanguage.Greek:
					{
						return "el-GR";
					}
				case SystemLanguage.Hebrew:
					{
						return "he-IL";
					}
				case SystemLanguage.Hungarian:
					{
						return "hu-HU";
					}
				case SystemLanguage.Icelandic:
					{
						return "is-IS";
					}
				case SystemLanguage.Indonesian:
					{
						return "id-ID";
					}
				case SystemLanguage.Italian:
					{
						return "it-IT";
					}
				case SystemLanguage.Japanese:
					{
						return "ja-JP";
					}
				case SystemLanguage.Korean:
					{
						return "ko-KR";
					}
				case SystemLanguage.Latvian:
					{
						return "lv-LV";
					}
				case SystemLanguage.Lithuanian:
					{
						return "lt-LT";
					}
				case SystemLanguage.Norwegian:
					{
						return "nb-NO";
					}
				case SystemLanguage.Polish:
					{
						return "pl-PL";
					}
				case SystemLanguage.Portuguese:
					{
						return "pt-PT";
					}
				case SystemLanguage.Romanian:
					{
						return "ro-RO";
					}
				case SystemLanguage.Russian:
					{
						return "ru-RU";
					}
				case SystemLanguage.SerboCroatian:
					{
						return "hr-HR";
					}
				case SystemLanguage.Slovak:
					{
						return "sk-SK";
					}
				case SystemLanguage.Slovenian:
					{
						return "sl-SI";
					}
				case SystemLanguage.Spanish:
					{
						return "es-ES";
					}
				case SystemLanguage.Swedish:
					{
						return "sv-SE";
					}
				case SystemLanguage.Thai:
					{
						return "th-TH";
					}
				case SystemLanguage.Turkish:
					{
						return "tr-TR";
					}
				case SystemLanguage.Ukrainian:
					{
						return "uk-UA";
					}
				case SystemLanguage.Vietnamese:
					{
						return "vi-VN";
					}
				// Unknown and unlisted languages fall back to the default language code.
				default:
					{
						return LanguageContext.Instance.GetDefaultLanguageCode();
					}
			}
		}

		/// <summary>
		/// Gets the system language as a "ISO639-1" 2-letter code.
		/// If no code found or the language is "Unknown" will return "EN" if not overriden
		/// </summary>
		/// <returns> The ISO 639-1 2-letter code.</returns>
		public static string Get2LetterISOCodeFromSystemLanguage()
		{
			SystemLanguage lang = Application.systemLanguage;

			// Kept for any language not listed below.
			string code = "EN";

			switch (lang)
			{
				case SystemLanguage.Afrikaans:
				{
					code = "AF";
					break;
				}
				case SystemLanguage.Arabic:
				{
					code = "AR";
					break;
				}
				case SystemLanguage.Basque:
				{
					code = "EU";
					break;
				}
				case SystemLanguage.Belarusian:
				{
					code = "BE";
					break;
				}
				case SystemLanguage.Bulgarian:
				{
					code = "BG";
					break;
				}
				case SystemLanguage.Catalan:
				{
					code = "CA";
					break;
				}
				case SystemLanguage.ChineseSimplified:
				case SystemLanguage.ChineseTraditional:
				case SystemLanguage.Chinese:
				{
					code = "ZH";
					break;
				}
				case SystemLanguage.Czech:
				{
					code = "CS";
					break;
				}
				case SystemLanguage.Danish:
				{
					code = "DA";
					break;
				}
				case SystemLanguage.Dutch:
				{
					code = "NL";
					break;
				}
				case SystemLanguage.English:
				{
					code = "EN";
					break;
				}
				case SystemLanguage.Estonian:
				{
					code = "ET";
					break;
				}
				case SystemLanguage.Faroese:
				{
					code = "FO";
					break;
				}
				case SystemLanguage.Finnish:
				{
					code = "FI";
					break;
				}
				case SystemLanguage.French:
				{
					code = "FR";
					break;
				}
				case SystemLanguage.German:
				{
					code = "DE";
					break;
				}
				case SystemLanguage.Greek:
				{
					code = "EL";
					break;
				}
				case SystemLanguage.Hebrew:
				{
					code = "IW";
					break;
				}
				case SystemLanguage.Hungarian:
				{
					code = "HU";
					break;
				}
				case SystemLanguage.Icelandic:
				{
					code = "IS";
					break;
				}
				case SystemLanguage.Indonesian:
				{
					code = "IN";
					break;
				}
				case SystemLanguage.Italian:
				{
					code = "IT";
					break;
				}
				case SystemLanguage.Japanese:
				{
					code = "JA";
					break;
				}
				case SystemLanguage.Korean:
				{
					code = "KO";
					break;
				}
				case SystemLanguage.Latvian:
				{
					code = "LV";
					break;
				}
				case SystemLanguage.Lithuanian:
				{
					code = "LT";
					break;
				}
				case SystemLanguage.Norwegian:
				{
					code = "NO";
					break;
				}
				case SystemLanguage.Polish:
				{
					code = "PL";
					break;
				}
				case SystemLanguage.Portuguese:
				{
					code = "PT";
					break;
				}
				case SystemLanguage.Romanian:
				{
					code = "RO";
					break;
				}
				case SystemLanguage.Russian:
				{
					code = "RU";
					break;
				}
				case SystemLanguage.SerboCroatian:
				{
					code = "SH";
					break;
				}
				case SystemLanguage.Slovak:
				{
					code = "SK";
					break;
				}
				case SystemLanguage.Slovenian:
				{
					code = "SL";
					break;
				}
				case SystemLanguage.Spanish:
				{
					code = "ES";
					break;
				}
				case SystemLanguage.Swedish:
				{
					code = "SV";
					break;
				}
				case SystemLanguage.Thai:
				{
					code = "TH";
					break;
				}
				case SystemLanguage.Turkish:
				{
					code = "TR";
					break;
				}
				case SystemLanguage.Ukrainian:
				{
					code = "UK";
					break;
				}
				case SystemLanguage.Unknown:
				{
					code = "EN";
					break;
				}
				case SystemLanguage.Vietnamese:
				{
					code = "VI";
					break;
				}
			}

			return code;
		}

		/// <summary>
		/// Gets the "ISO639-1" 2-letter code from a full code (e.g. en-US, en-GB, fr-FR, es-ES).
		/// </summary>
		/// <returns>The 2 letter ISO639-1 code.</returns>
		/// <param name="code">The full code.</param>
		public static string Get2LetterISOCodeFromFull(string code)
		{
			// Only these five codes are recognized. Anything else, including null, returns null.
			switch (code)
			{
				case "en-US":
				case "en-GB":
				{
					return "EN";
				}
				case "fr-FR":
				{
					return "FR";
				}
				case "de-DE":
				{
					return "DE";
				}
				case "es-ES":
				{
					return "ES";
				}
				case "ru-RU":
				{
					return "RU";
				}
			}

			return null;
		}
	}
}
