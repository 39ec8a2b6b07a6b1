using System;
using System.Text;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientUnity.Localization;

namespace BelsaNex.ClientUnity.Common
{
	/// <summary>
	/// Reads a flat JSON object of string pairs by hand, without JsonReader. Number, true, false
	/// and null values are skipped. An array or object value, like malformed text, is logged and
	/// ends the scan, keeping the pairs read before it.
	/// </summary>
	public static class LanguageFileParser
	{
		public static void ParseFile(LanguageFile file, string text)
		{
			if (text == null)
			{
				return;
			}

			int index = SkipWhiteSpace(text, 0);

			if (!Expect(text, ref index, '{'))
			{
				return;
			}

			while (true)
			{
				index = SkipWhiteSpace(text, index);

				if (index < text.Length && text[index] == '}')
				{
					return;
				}

				string key = ReadString(text, ref index);

				if (key == null || !Expect(text, ref index, ':'))
				{
					return;
				}

				index = SkipWhiteSpace(text, index);

				if (index < text.Length && text[index] == '"')
				{
					string value = ReadString(text, ref index);

					if (value == null)
					{
						return;
					}

					file.Add(key, value);
				}
				else if (!SkipLiteral(text, ref index))
				{
					return;
				}

				index = SkipWhiteSpace(text, index);

				if (index < text.Length && text[index] == ',')
				{
					index++;
					continue;
				}

				Expect(text, ref index, '}');
				return;
			}
		}

		private static int SkipWhiteSpace(string text, int index)
		{
			while (index < text.Length && char.IsWhiteSpace(text[index]))
			{
				index++;
			}

			return index;
		}

		/// <summary>
		/// Steps over the expected character after any white space, or logs the text as malformed.
		/// </summary>
		private static bool Expect(string text, ref int index, char expected)
		{
			index = SkipWhiteSpace(text, index);

			if (index < text.Length && text[index] == expected)
			{
				index++;
				return true;
			}

			FrameworkLogger.Error("Invalid language file: expected '" + expected + "' at " + index);
			return false;
		}

		/// <summary>
		/// Steps over a number, true, false or null.
		/// </summary>
		private static bool SkipLiteral(string text, ref int index)
		{
			int start = index;

			while (index < text.Length && (char.IsLetterOrDigit(text[index]) || text[index] == '-' || text[index] == '+' || text[index] == '.'))
			{
				index++;
			}

			if (index == start)
			{
				FrameworkLogger.Error("Invalid language file: unexpected value at " + index);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reads a quoted string at index, white space before it allowed, and resolves its escapes.
		/// Null, logged, for a string that is malformed or not there.
		/// </summary>
		private static string ReadString(string text, ref int index)
		{
			if (!Expect(text, ref index, '"'))
			{
				return null;
			}

			StringBuilder result = new StringBuilder();

			while (index < text.Length)
			{
				char character = text[index++];

				if (character == '"')
				{
					return result.ToString();
				}

				if (character != '\\')
				{
					result.Append(character);
					continue;
				}

				if (index >= text.Length)
				{
					break;
				}

				char escape = text[index++];

				switch (escape)
				{
					case '"':
					case '\\':
					case '/':
						{
							result.Append(escape);
							break;
						}
					case 'b':
						{
							result.Append('\b');
							break;
						}
					case 'f':
						{
							result.Append('\f');
							break;
						}
					case 'n':
						{
							result.Append('\n');
							break;
						}
					case 'r':
						{
							result.Append('\r');
							break;
						}
					case 't':
						{
							result.Append('\t');
							break;
						}
					case 'u':
						{
							int code;

							if (index + 4 > text.Length || !int.TryParse(text.Substring(index, 4), System.Globalization.NumberStyles.HexNumber, null, out code))
							{
								FrameworkLogger.Error("Invalid language file: bad unicode escape at " + index);
								return null;
							}

							result.Append((char)code);
							index += 4;
							break;
						}
					default:
						{
							FrameworkLogger.Error("Invalid language file: bad escape at " + index);
							return null;
						}
				}
			}

			FrameworkLogger.Error("Invalid language file: unterminated string");
			return null;
		}
	}
}
