/*
 * Holds one language's key-to-text map with its LanguageVersionInfo and fills it from a flat JSON
 * object of string values. Add accepts only non-null entries whose key starts with "~", and keeps
 * the first value when a key repeats. LanguageVersionInfo identifies a file by language code and
 * number, and LanguageContext compares it to decide whether a reload is needed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BelsaNex.ClientUnity.Common;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Utils;
using LitJson;

namespace BelsaNex.ClientUnity.Localization
{
    public class LanguageFile
    {
		private Dictionary<string, string> languageMap;

		/// <summary>
		/// LanguageContext compares this against request versions to skip loading a table it
		/// already holds.
		/// </summary>
		public LanguageVersionInfo version;

		public LanguageFile(LanguageVersionInfo version)
		{
			languageMap = new Dictionary<string, string>();
			this.version = version;
		}

		public void SetVersionInfo(LanguageVersionInfo version)
		{
			this.version = version;
		}

		internal void Add(string key, string value)
		{
			// The null check must come first, because ValidateLanguagePrefix calls StartsWith on
			// the key.
			if (value == null || key == null || !LanguageUtils.ValidateLanguagePrefix(key))
			{
				return;
			}

			// The first value wins; later duplicates are only logged.
			if (languageMap.ContainsKey(key))
			{
				FrameworkLogger.Warning("Duplicate language entry: " + key);
				return;
			}

			languageMap[key] = value;
		}

		internal void Add(LanguageEntry entry)
		{
			if (entry.value == null || entry.key == null || !LanguageUtils.ValidateLanguagePrefix(entry.key))
			{
				return;
			}

			if (languageMap.ContainsKey(entry.key))
			{
				FrameworkLogger.Warning("Duplicate language entry: " + entry.key);
				return;
			}

			languageMap[entry.key] = entry.value;
		}

		public bool IsEmpty()
		{
			return languageMap.Count == 0;
		}

		public void Clear()
		{
			languageMap.Clear();
		}

		public int Count()
		{
			return languageMap.Count;
		}

		public bool ContainsKey(string key)
		{
			return languageMap.ContainsKey(key);
		}

		public string Get(string key)
		{
			string result = null;

			// On a miss, TryGetValue leaves result as null.
			languageMap.TryGetValue(key, out result);

			if (result == null)
			{
				FrameworkLogger.Warning("Language entry for [key=" + key + ", language=" + version.languageCode + "] is null");
			}

			return result;
		}

		public Dictionary<string, string> GetRawDictionary()
		{
			// Returns the live map, so changes made through it alter this file.
			return languageMap;
		}

		/// <summary>
		/// Returns false only when the text cannot be read; JSON errors are logged inside Parse and
		/// still return true.
		/// </summary>
		public bool ParseFile(String path)
		{
			string text = FileUtils.ReadTextFile(path);

			if (text == null)
			{
				return false;
			}

			Parse(text);

			return true;
		}

		public void Parse(byte[] data)
		{
			Parse(FileUtils.GetString(data));
		}

		public class LanguageEntry
		{
			public string key;
			public string value;
		}

		/// <summary>
		/// Clears the table first, whereas Parse adds to the existing entries, where duplicates are
		/// dropped.
		/// </summary>
		public void ParseFast(string text)
		{
			Clear();
			LanguageFileParser.ParseFile(this, text);
		}

		public void Parse(string text)
		{
            if (text == null)
            {
                return;
            }

            JsonReader reader = null;

            try
            {
                reader = new JsonReader(text);

                string key = null;
                string value = null;

                bool parsedStart = false;

                while (reader.Read())
                {
                    var token = reader.Token;

                    if (token == JsonToken.ObjectStart)
                    {
                        if (parsedStart)
                        {
                            // A nested object raises this; it is caught below, and entries added
                            // before it remain.
                            throw new JsonException("Invalid language doc");
                        }
                        parsedStart = true;
                    }
                    else if (token == JsonToken.ObjectEnd)
                    {
                        // The first closing brace ends parsing, and anything after it is ignored.
                        break;
                    }
                    else if (token == JsonToken.PropertyName)
                    {
                        // The key stays set until the next property name, and non-string values
                        // are skipped.
                        key = reader.Value as string;
                    }
                    else if (token == JsonToken.String)
                    {
                        // Needs to be after we have read the object name
                        if (key != null)
                        {
                            if (parsedStart)
                            {
                                // Scan value now
                                value = reader.Value as string;

                                Add(key, value);
                            }
                        }
                    }
                }
            }
            catch(JsonException ex)
            {
                // Logged and not rethrown, so callers see a partly filled table.
                FrameworkLogger.Exception(ex);
            }
            finally
            {
                if(reader != null)
				{
                    reader.Close();
				}
            }
        }
    }

	public class LanguageVersionInfo
	{
		public string languageCode; // e.g: en-US
		public int version;

		public LanguageVersionInfo(string languageCode) : this(languageCode, 0)
		{ }

		public LanguageVersionInfo(string languageCode, int version)
		{
			this.languageCode = languageCode;
			this.version = version;
		}

		public override int GetHashCode()
		{
			// From the same fields as Equals.
			return languageCode.GetHashCode() ^ version;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			LanguageVersionInfo other = obj as LanguageVersionInfo;

			if (other == null)
			{
				return false;
			}

			// The language code is compared case-sensitively.
			return this.languageCode.Equals(other.languageCode)
				&& this.version == other.version;
		}
	}
}
