/*
 * Builds game molds in two passes over a JSON object whose top-level properties each hold one mold
 * type. PreParse records each type's object as an offset span and sorts the spans by schema
 * complexity. It then splits each span into a base object, which is the text minus its "_subtypes"
 * property, and one object per subtype. The parsed JsonData is stored in a map keyed by type and
 * then subtype, with the base stored under the type's own name. Parse then walks that map and
 * creates a mold per stored entry of each type the manager does not already hold. Subtype molds
 * get the base data applied before their own. The map is cleared when Parse is done.
 */
using System.Collections.Generic;
using System.Reflection;
using LitJson;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Utils;
using BelsaNex.ClientUnity.Common;
using BelsaNex.ClientUnity.Data.Interfaces;
using BelsaNex.ClientUnity.Data.Parser;
using BelsaNex.ClientUnity.Data.Utils;
using BelsaNex.Schema;


namespace BelsaNex.ClientUnity.Data.Parser
{
	public class MoldReaderJson : BaseMoldReader {

		/// <summary>
		/// Maps a type name to its subtype names and their parsed data; a type's base object sits
		/// under a subtype key equal to the type name.
		/// </summary>
		private Dictionary<string, Dictionary<string, JsonData>> molds;

		public MoldReaderJson() {
			this.molds = new Dictionary<string, Dictionary<string, JsonData>>();
		}

		/// <summary>
		/// True only between PreParse and the Reset at the end of Parse.
		/// </summary>
		public bool HasMolds() {
			return molds.Count > 0;
		}

		private void AddMold(string type, string subtype, JsonData json) {
			Dictionary<string, JsonData> dictionary = null;
			if (!molds.TryGetValue(type, out dictionary)) {
				dictionary = new Dictionary<string, JsonData>();
				molds[type] = dictionary;

			}
			// Dictionary.Add throws ArgumentException on a repeated key, such as a subtype named
			// like its own type or a type that appears twice at the top level.
			dictionary.Add(subtype, json);
		}

		public JsonData GetMold(string type, string subtype) {

			if (type == null) {
				FrameworkLogger.Error("Missing type, subtype: "+subtype);
				return null;
			}
			// A null subtype asks for the base object.
			if (subtype == null) {
				subtype = type;
			}
			Dictionary<string, JsonData> dictionary = null;
			if (molds.TryGetValue(type, out dictionary)) {
				JsonData data = null;
				dictionary.TryGetValue(subtype, out data);
				return data;
			}

			return null;
		}

		public void Reset() {
			molds.Clear();
		}



		private void PreParse(IMoldManager moldManagerInterface, string json) {
			Reset();

			MoldManager moldManager = (MoldManager)moldManagerInterface;
			List<MoldOffset> values = GetObjectPropertyExperimental(json, 0);
			if (values == null) {
				return;
			}


			JsonSchema schema = moldManager.GetSchema();
			if (schema != null) {
				JsonSchemaComplexityComparer comparer = new JsonSchemaComplexityComparer(schema, false);
				values.Sort(comparer);
			}

			foreach (MoldOffset value in values) {
				ParseJsonData(moldManager, json, value, values);
			}
		}



		private void ParseJsonData(MoldManager moldManager, string json, MoldOffset value, List<MoldOffset> values) {
			Dictionary<string, string> subtypes = GetMoldSubtypes(json, value);
			if (subtypes.Count > 0) {
				foreach (KeyValuePair<string, string> pair in subtypes) {
					JsonData data = JsonUtils.ConvertToJsonData(pair.Value);
					AddMold(value.name, pair.Key, data);
				}
			}
		}

		private Dictionary<string, string> GetMoldSubtypes(string json, MoldOffset value) {
			Dictionary<string, string> subtypes = new Dictionary<string, string>();
			string content = new SubStringReader(json, value.position, value.length).ReadToEnd();
			int subtypesProperty = content.IndexOf("\"_subtypes\"");
			// Without a "_subtypes" key, the whole mold text becomes the base entry.
			if (subtypesProperty == -1) {
				subtypes.Add(value.name, content);
			} else {
				int subtypesStart = content.IndexOf(tokenObjectStart, subtypesProperty);
				int subtypesEnd = -1;

				if (FindEndObject(content, subtypesStart + 1, out subtypesEnd)) {
					// end is one past the closing brace of the subtypes object, so the cut covers
					// everything from the key through that brace.
					string baseJson = StripBaseObject(content, subtypesProperty, subtypesEnd + 1);
					if (!string.IsNullOrEmpty(baseJson)) {
						subtypes.Add(value.name, baseJson);
					}
					// This slice stops before the closing brace of the subtypes object;
					// SplitSubtypes only extracts the inner property objects, so it does not need
					// that brace.
					string subtypesJson = content.Substring(subtypesStart, subtypesEnd - subtypesStart);
					SplitSubtypes(subtypesJson, subtypes);


				} else {
					// If the subtypes object is unbalanced, the whole text, subtypes included, is
					// stored as the base.
					subtypes.Add(value.name, content);
				}



			}
			return subtypes;
		}

		private void SplitSubtypes(string subtypesJson, Dictionary<string,string> subtypes) {
			// For {"red":{"hp":1},"blue":{} this adds red with {"hp":1} and blue with {}; each new
			// search resumes at the previous object's closing brace, so keys nested inside it are
			// never taken as subtype names.
			int propertyStart = subtypesJson.IndexOf(tokenQuotationMark);
			while (propertyStart != -1) {

				int propertyEnd = subtypesJson.IndexOf(tokenQuotationMark, propertyStart + 1);
				if (propertyEnd == -1) {
					break;
				}

				string propertyName = subtypesJson.Substring(propertyStart  + 1, propertyEnd - propertyStart - 1);

				// No ':' is checked for; the next '{' after the name is taken as its value.
				int objectStart = subtypesJson.IndexOf(tokenObjectStart, propertyEnd);
				if (objectStart == -1) {
					break;
				}
				int objectEnd = -1;
				if (!FindEndObject(subtypesJson, objectStart + 1, out objectEnd)) {
					break;
				}

				string json = subtypesJson.Substring(objectStart, (objectEnd - objectStart) + 1);

				subtypes.Add(propertyName, json);



				//
				// Move next to the end of this object
				//

				propertyStart = subtypesJson.IndexOf(tokenQuotationMark, objectEnd);
				



			}
		}

		/// <summary>
		/// Cuts from the "_subtypes" key up to end. Walking back over whitespace, a preceding comma
		/// is cut too, so no separator is left dangling. Any other character stops the walk. With
		/// no preceding comma, the property came first, and a following comma is cut instead.
		/// </summary>
		private string StripBaseObject(string moldsJson, int start, int end) {
			//
			// Strip out subtypes
			// Strip out trailing comma from base object

			int baseEnd = start;
			// For {"hp":1, "_subtypes":{...}} the walk back passes the space and stops on the
			// comma, giving {"hp":1}; for {"_subtypes":{...}, "hp":1} it stops on '{', so the
			// forward loop removes the following comma instead, giving { "hp":1}.
			for (int i = start - 1; i >= 0; --i) {
				char c = moldsJson[i];
				if (c == tokenValueSeparator) {
					baseEnd = i;
					break;
				}
				if (!char.IsWhiteSpace(c)) {
					break;
				}
			}
			for (int i = end; baseEnd == start && i < moldsJson.Length; ++i) {
				char c = moldsJson[i];
				if (c == tokenValueSeparator) {
					end = i + 1;
					break;
				}
				if (!char.IsWhiteSpace(c)) {
					break;
				}
			}

			string startString = moldsJson.Substring(0, baseEnd);
			string endString = moldsJson.Substring(end);
			return startString + endString;
		}




		/// <summary>
		/// LateParse reads the map that PreParse fills; the Reset afterwards releases the parsed
		/// data.
		/// </summary>
		public override void Parse(IMoldManager moldManagerInterface, string json) {
			PreParse(moldManagerInterface, json);

			MoldManager moldManager = (MoldManager)moldManagerInterface;
			JsonSchema schema = moldManager.GetSchema();

			foreach (KeyValuePair<string, Dictionary<string, JsonData>> pair in molds) {
				string type = pair.Key;
				Dictionary<string, JsonData> subtypes = pair.Value;
				LateParse(moldManager, type, subtypes);
			}
			Reset();
		}

		private void LateParse(MoldManager moldManager, string type, Dictionary<string, JsonData> subtypeJson) {
			if (subtypeJson == null) {
				return;
			}
			//
			// Base Object
			//

			if (moldManager.HasMolds(type)) {
				return;
			}

			
			JsonData baseObjectMold = GetMold(type, type);

			foreach (KeyValuePair<string, JsonData> pair in subtypeJson) {
				string subtype = pair.Key;
				JsonData subtypeMold = pair.Value;
				JsonGameMold mold = moldManager.CreateMold(type);
				if (mold == null) {
					// A null CreateMold result stops all remaining subtypes of this type, not only
					// the current one.
					return;
				}
				mold.SetMold();
				mold.subtype = subtype;
				// The base entry is parsed once; every other subtype gets the base data first and
				// its own data second.
				if (!type.Equals(subtype)) {
					JsonParserUtils.ParseObject(moldManager, mold, baseObjectMold);
				}
				JsonParserUtils.ParseObject(moldManager, mold, subtypeMold);
				moldManager.Add(mold);
			}
		}


		/// <summary>
		/// Uses the same scan as MoldReader.GetObjectProperty, but records each object as a start
		/// index and a length instead of copying the text; for {"a":{}} that gives position 5 and
		/// length 2.
		/// </summary>
		private List<MoldOffset> GetObjectPropertyExperimental(string json, int start) {

			int objectStart = json.IndexOf(tokenObjectStart, start);
			int objectEnd = json.IndexOf(tokenObjectEnd, start);
			if (objectStart < 0 || objectEnd < 0) {
				throw new JsonException("Invalid document");
			}

			List<MoldOffset> values = null;


			int propertyStart = json.IndexOf(tokenQuotationMark, objectStart);

			while (propertyStart >= 0) {
				int propertyEnd = json.IndexOf(tokenQuotationMark, propertyStart + 1);
				if (propertyEnd <= propertyStart) {
					//
					// Invalid end quote
					// Something is wrong with the file, just break

					break;
				}

				string name = json.Substring(propertyStart + 1, propertyEnd - propertyStart - 1);


				int valueStart;
				char nextCharacter;
				FindNextCharacter(json, propertyEnd + 1, out valueStart, out nextCharacter);
				if (nextCharacter != tokenValue) {
					break;
				}

				FindNextCharacter(json, valueStart + 1, out valueStart, out nextCharacter);

				if (nextCharacter != tokenObjectStart) {
					//
					// Not an object

					break;
				}
				int valueEnd;
				if (!FindEndObject(json, valueStart + 1, out valueEnd)) {
					//
					// End of json string

					break;
				}

				if (values == null) {
					values = new List<MoldOffset>();
				}

				values.Add(new MoldOffset(name, valueStart, valueEnd - valueStart + 1));

				//
				// Move to the end of this object
				//

				propertyStart = json.IndexOf(tokenQuotationMark, valueEnd + 1);
			}

			if (values == null) {
				return null;
			}
			return values;
		}


		private bool FindEndOfExperimental(string json, int start, char startChar, char endChar, out int position) {
			// Jumps between closing characters with IndexOf: each step counts the openers up to
			// the next closer, then subtracts one for that closer. For "{a{b}c}" with start 1, the
			// first closer is at 4 with one opener before it, so depth goes 1, 2, 1; the closer at
			// 6 has none, so depth reaches 0 and position is 6.
			int count = 1;
			int offset = start;
			int nextStart = -1;
			int nextEnd = json.IndexOf(endChar, offset);

			while (nextEnd != -1) {

				nextStart = json.IndexOf(startChar, offset);

				// Openers before offset were counted in an earlier step, so each opener is counted
				// once.
				for (; nextStart != -1; nextStart = json.IndexOf(startChar, nextStart + 1)) {
					if (nextStart > nextEnd) {
						break;
					} else {
						++count;
					}
				}

				--count;


				if (count == 0) {
					position = nextEnd;
					return true;
				}

				offset = nextEnd + 1;
				nextEnd = json.IndexOf(endChar, offset);

			}

			position = -1;
			return false;
		}

		protected override bool FindEndArray(string json, int start, out int position) {
			return FindEndOfExperimental(json, start, tokenArrayStart, tokenArrayEnd, out position);
		}

		protected override bool FindEndObject(string json, int start, out int position) {
			return FindEndOfExperimental(json, start, tokenObjectStart, tokenObjectEnd, out position);
		}
	}
}
