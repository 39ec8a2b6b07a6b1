/*
 * Builds game molds from a JSON object whose top-level properties each hold one mold type as an
 * object. Parse splits the text into name and object-text pairs with a brace-counting scan, orders
 * them by schema complexity when a schema exists, and then drains the list. For each entry it
 * removes the entry, builds any schema dependencies still in the list first, then creates a mold,
 * fills it from the parsed JSON and adds it to the manager. A "_subtypes" property inside an entry
 * yields one mold per non-empty subtype. Each of these comes from CloneMold with the base type
 * name and is then filled with that subtype's own data.
 */
using System;
using System.Collections.Generic;
using LitJson;
using BelsaNex.Schema;
using BelsaNex.Schema.Cache;
using BelsaNex.ClientFramework.Utils;
using BelsaNex.ClientUnity.Data.Interfaces;
using BelsaNex.ClientUnity.Data.Utils;

namespace BelsaNex.ClientUnity.Data.Parser {
	
	/// <summary>
	/// Responsible for reading a JSON stream of mold information
	/// </summary>
	public class MoldReader : BaseMoldReader {

		/// <summary>
		/// Parses the JSON data representation of mold data to initalize the mold manager.
		/// NOTE: There is no validation, the json data is expected to be valid
		/// </summary>
		public override void Parse(IMoldManager moldManagerInterface, string json) {

			// Throws JsonException when the text has no '{' or no '}'; a null result means no
			// object-valued property was found, and the manager is left untouched.
			List<JsonPropertyKeyValue> values = GetObjectProperty(json, 0);
			if (values == null) {
				return;
			}

			// The cast throws InvalidCastException for any other IMoldManager implementation.
			MoldManager moldManager = (MoldManager)moldManagerInterface;

			//
			// Parse the object properties sorted from less complex to more complex schemas
			//

			
			JsonSchema schema = moldManager.GetSchema();
			if (schema != null) {
				JsonSchemaComplexityComparer comparer = new JsonSchemaComplexityComparer(schema, false);
				values.Sort(comparer);
			}

			// ParseJsonObject removes the entry it is given, and possibly dependency entries too,
			// so the list shrinks on every pass, the loop ends, and no entry is parsed twice.
			while (values.Count > 0) {
				JsonPropertyKeyValue value = values[0];


				ParseJsonObject(moldManager, value, values);
			}



		}

		private JsonPropertyKeyValue GetDependencyMold(List<JsonPropertyKeyValue> list, string name) {
			for (int i = 0, count = list.Count; i < count; ++i) {
				JsonPropertyKeyValue current = list[i];
				if (current.name.Equals(name)) {
					return current;
				}
			}
			return null;
		}

		private void ParseJsonObject(MoldManager moldManager, JsonPropertyKeyValue value, List<JsonPropertyKeyValue> values) {
			// Removing before resolving dependencies keeps cycles finite: if A depends on B and B
			// on A, B no longer finds A in the list and does not recurse back.
			values.Remove(value);

			ParseDependencies(moldManager, value, values);

			// An entry that is exactly "{}" produces no mold.
			if (value.json.Equals(emptyObject, StringComparison.OrdinalIgnoreCase)) {
				return;
			}

			JsonData json = JsonUtils.ConvertToJsonData(value.json);
			if (json == null) {
				return;
			}
			//
			// Setup object
			//
			

		

			JsonGameMold mold = moldManager.CreateMold(value.name);
			if (mold == null) {
				return;
			}
			mold.SetMold();
			JsonParserUtils.ParseObject(moldManager, mold, json);
			moldManager.Add(mold);

			//
			// Parse object properties
			//

			int subTypes = 0;
			int endSubtype = 0;

			//Find the "_subtypes" identifier
			if (FindProperty(value.json, subtypesIdentifier, out subTypes, out endSubtype)) {
				// The length includes the closing brace; for a value spanning indexes 10 to 25
				// this takes 16 characters.
				string subTypeJson = value.json.Substring(subTypes, (endSubtype - subTypes) + 1);
				ParseSubtypes(moldManager, value.name, subTypeJson);
			}
		}

		private void ParseDependencies(MoldManager moldManager, JsonPropertyKeyValue value, List<JsonPropertyKeyValue> values) {

			JsonSchema schema = moldManager.GetSchema();
			if (schema == null) {
				return;
			}

			// Only dependencies not yet parsed are still in the list; names already handled or
			// never present are skipped.
			List<string> dependencies = schema.GetDependencies(value.name);
			if (dependencies != null) {
				for (int i = 0, count = dependencies.Count; i < count; ++i) {
					string dependency = dependencies[i];
					JsonPropertyKeyValue dependencyJson = GetDependencyMold(values, dependency);
					if (dependencyJson != null) {
						ParseJsonObject(moldManager, dependencyJson, values);
					}
				}
			}
		}

		private void ParseSubtypes(MoldManager moldManager, string moldName, string json) {

			List<JsonPropertyKeyValue> values = GetObjectProperty(json, 0);
			if (values == null) {
				return;
			}

			for (int i = 0, count = values.Count; i < count; ++i) {
				JsonPropertyKeyValue value = values[i];

				if (value.json.Equals(emptyObject)) {
					continue;
				}

				JsonData jsonData = JsonUtils.ConvertToJsonData(value.json);
				// The base mold was added by ParseJsonObject just before this call; a null clone
				// skips that subtype.
				JsonGameMold mold = moldManager.CloneMold(moldName, value.name);
				if (mold != null) {
					mold.subtype = value.name;
					mold.SetMold();

					JsonParserUtils.ParseObject(moldManager, mold, jsonData);
					moldManager.Add(mold);
				}
			}
		}

		private List<JsonPropertyKeyValue> GetObjectProperty(string json, int start) {

			int objectStart = json.IndexOf(tokenObjectStart, start);
			int objectEnd = json.IndexOf(tokenObjectEnd, start);
			if(objectStart < 0 || objectEnd < 0) {
				throw new JsonException("Invalid document");
			}

			List<JsonPropertyKeyValue> values = null;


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
				if(nextCharacter != tokenValue) {
					break;
				}

				FindNextCharacter(json, valueStart + 1, out valueStart, out nextCharacter);

				// Only object-valued properties are collected; a missing ':' or the first
				// non-object value ends the scan, and everything after it is dropped.
				if(nextCharacter != tokenObjectStart) {
					//
					// Not an object

					break;
				}
				int valueEnd;
				if(!FindEndObject(json, valueStart + 1, out valueEnd)) {
					//
					// End of json string

					break;
				}

				if (values == null) {
					values = new List<JsonPropertyKeyValue>();
				}

				// For {"a":{"x":1},"b":{}} this yields ("a", {"x":1}) then ("b", {}); the next
				// search starts after the value's closing brace, so quotes inside it are not read
				// as names.
				string propertyValue = json.Substring(valueStart, (valueEnd - valueStart) + 1);
				values.Add(new JsonPropertyKeyValue(name, propertyValue));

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


		private bool FindEndOf(string json, int start, char startChar, char endChar, out int position) {
			// start points just past the opening character, so depth begins at 1; for "{a{b}c}"
			// with start 1, depth becomes 2 at index 2, 1 at index 4 and 0 at index 6, giving
			// position 6. Unbalanced input gives -1 and false.
			int count = 1;

			for (int i = start, end = json.Length; i < end; ++i) {
				char current = json[i];
				if(current == startChar) {
					++count;
				} else if (current == endChar) {
					--count;
				}

				if(count == 0) {
					position = i;
					return true;
				}
			}

			position = -1;
			return false;
		}

		protected override bool FindEndArray(string json, int start, out int position) {
			return FindEndOf(json, start, tokenArrayStart, tokenArrayEnd, out position);
		}

		protected override bool FindEndObject(string json, int start, out int position) {
			return FindEndOf(json, start, tokenObjectStart, tokenObjectEnd, out position);
		}
	}
}
