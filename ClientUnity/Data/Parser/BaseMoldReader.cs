using System;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientUnity.Data.Interfaces;

namespace BelsaNex.ClientUnity.Data.Parser {
	/// <summary>
	/// Character-level JSON scanning shared by the mold readers. String contents and escapes are
	/// not tracked.
	/// </summary>
	public abstract class BaseMoldReader : IMoldReader {

		public const char tokenObjectStart = '{';
		public const char tokenObjectEnd = '}';
		public const char tokenArrayStart = '[';
		public const char tokenArrayEnd = ']';
		public const char tokenValue = ':';
		public const char tokenValueSeparator = ',';
		public const char tokenQuotationMark = '\"';
		public const string subtypesIdentifier = "_subtypes";
		public const string emptyObject = "{}";

		public abstract void Parse(IMoldManager moldManager, string json);

		protected abstract bool FindEndArray(string json, int start, out int position);
		protected abstract bool FindEndObject(string json, int start, out int position);

		/// <summary>
		/// Finds this point in the json string if it is this given named property
		/// </summary>
		/// <param name="json">The json string</param>
		/// <param name="name">The name of the property</param>
		/// <param name="objectStart">Object start.</param>
		/// <param name="objectEnd">Object end.</param>
		protected bool FindProperty(string json, string name, out int objectStart, out int objectEnd) {

			// On success, objectStart is the first character of the value and objectEnd is the
			// closing brace of an object value. Use the outputs only when true is returned.
			objectStart = -1;
			objectEnd = -1;

			//
			// Find basic properties in the subtype
			//

			int propertyStart = json.IndexOf(tokenQuotationMark);

			while (propertyStart >= 0) {
				int propertyEnd = json.IndexOf(tokenQuotationMark, propertyStart + 1);

				if (propertyEnd <= propertyStart) {
					//
					// Invalid end quote
					// Something is wrong with the file, just break
					break;
				}

				string current = json.Substring(propertyStart + 1, propertyEnd - propertyStart - 1);

				int valueStart = 0;
				char nextCharacter;
				FindNextCharacter(json, propertyEnd + 1, out valueStart, out nextCharacter);
				if (nextCharacter != tokenValue) {
					break;
				}
				FindNextCharacter(json, valueStart + 1, out valueStart, out nextCharacter);
				
				objectStart = valueStart;
				objectEnd = -1;
				if (nextCharacter == tokenObjectStart) {

					//
					// Eval property value is an object
					//

					if (!FindEndObject(json, valueStart + 1, out objectEnd)) {
						break;
					}
				} else if (nextCharacter == tokenArrayStart) {
					//
					// Assume array
					//

					if (!FindEndArray(json, valueStart + 1, out objectEnd)) {
						break;
					}
				}

				if (current.Equals(name)) {
					return true;
				}

				// A non-matching value is skipped to the first comma after it, past the end of an
				// object or array value.
				objectEnd = json.IndexOf(tokenValueSeparator, Math.Max(valueStart, objectEnd));
				if(objectEnd < 0) {
					break;
				}
				propertyStart = json.IndexOf(tokenQuotationMark, objectEnd);
			} 
			return false;
		}

		/// <summary>
		/// Returns the position of the comma after the value, or false when none follows, as for
		/// the last value.
		/// </summary>
		protected bool FindValueEnd(string json, int start, out int position) {
			char nextCharacter;
			FindNextCharacter(json, start + 1, out position, out nextCharacter);

			if (nextCharacter == tokenObjectStart) {
				//
				// Eval property value is an object
				//

				if (!FindEndObject(json, position + 1, out position)) {
					return false;
				}
			} else if (nextCharacter == tokenArrayStart) {
				//
				// Assume array
				//
				if (!FindEndArray(json, position + 1, out position)) {
					return false;
				}
			}

			position = json.IndexOf(tokenValueSeparator, position);
			if (position < 0) {
				return false;
			}
			return true;
		}


		//
		// Find next characters (non whitespace)
		//


		protected bool FindNextCharacter(string json, int start, out int position, out char nextCharacter) {
			// Returns '\0' and -1 when only whitespace remains, which fails every token comparison
			// the callers make.
			for (int i = start, end = json.Length; i < end; ++i) {
				char current = json[i];

				if(!char.IsWhiteSpace(current)) {
					nextCharacter = current;
					position = i;
					return true;
				}
			}
			nextCharacter = '\0';
			position = -1;
			return false;
		}


	}


	/// <summary>
	/// Locates a mold's object text in the source: position is its '{', and length includes the
	/// closing '}'.
	/// </summary>
	public class MoldOffset {
		public readonly string name;
		public readonly int position;
		public readonly int length;
		public MoldOffset(string name, int position, int length) {
			this.name = name;
			this.position = position;
			this.length = length;
		}
	}

}
