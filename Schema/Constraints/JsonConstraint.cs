/*
 * Turns the token list cached for one schema property, a JSON array such as ["#str", 1, 20,
 * "ALLOW_NULL"], into a constraint object. GetConstraint strips the outer brackets, takes the type
 * name, pulls out an ALLOW_NULL marker wherever it sits, reads a one-character data-type prefix,
 * then hands the remaining tokens to the branch for array, doc, str or counter. The private
 * helpers consume the list in place, which is how a nested array constraint shares it with its
 * caller.
 */
using BelsaNex.Schema.Cache;
using System;
using System.Collections.Generic;
namespace BelsaNex.Schema.Constraints {
  public class JsonConstraint {
    /// <summary>
    /// Matched case-insensitively against string tokens anywhere after the type name.
    /// </summary>
    public static readonly string AllowNullString = "ALLOW_NULL";
    /// <summary>
    /// Optional first characters of a type name; each selects a JsonConstraintDataType and is
    /// ignored when matching the type keyword.
    /// </summary>
    public static readonly char DynamicDataCharacter = '+';
    public static readonly char CachedDataCharacter = '#';
    public static readonly char SecretDataCharacter = '?';
    /// <summary>
    /// Type keywords, compared case-insensitively after any prefix is dropped.
    /// </summary>
    public static readonly string ArrayTypeString = "array";
    public static readonly string DocumentTypeString = "doc";
    public static readonly string StringTypeString = "str";
    public static readonly string CounterTypeString = "counter";

    /// <summary>
    /// Type name as written, prefix included; ToString removes the prefix.
    /// </summary>
    public string type;
    public bool allowNull;
    public JsonConstraintDataType dataType;

    public JsonConstraint(string type, bool allowNull, JsonConstraintDataType dataType) {
      this.type = type;
      this.allowNull = allowNull;
      this.dataType = dataType;
    }

    /// <summary>
    /// Adds referenced document names to the list; the base constraint references none.
    /// </summary>
    public virtual void GetDependencies(List<string> dependencies) {

    }

    /// <summary>
    /// Iterates over tokens and returns an array constraint, document or some other constraint.
    /// </summary>
    public static JsonConstraint GetConstraint(List<JsonTokenCache> tokens) {
      // Fails on null, on fewer than three tokens, or on a list not wrapped in ArrayStart and
      // ArrayEnd, so an empty array gives null.
      if (RemoveArrayTokens(tokens) == false) {
        return null;
      }
      string typeName = GetString(tokens);
      if (typeName == null) {
        return null;
      }
      // Scans all remaining tokens, including those of a nested array, and removes only the first
      // ALLOW_NULL found.
      bool allowNull = IsAllowNull(tokens);
      JsonConstraintDataType dataType = JsonConstraintDataType.Default;
      // For example, "+str" gives Dynamic; an empty name or any other first character keeps
      // Default.
      if (typeName.Length > 0) {
        char prefix = typeName[0];
        if (prefix == JsonConstraint.DynamicDataCharacter) {
          dataType = JsonConstraintDataType.Dynamic;
        } else if (prefix == JsonConstraint.CachedDataCharacter) {
          dataType = JsonConstraintDataType.Cached;
        } else if (prefix == JsonConstraint.SecretDataCharacter) {
          dataType = JsonConstraintDataType.Secret;
        }
      }

      // There are no more tokens in the array.
      if (tokens.Count == 0) {
        // Even a keyword yields a plain constraint here: ["str", "ALLOW_NULL"] has its marker
        // removed, leaves no tokens and returns JsonConstraint rather than StringConstraint.
        return new JsonConstraint(typeName, allowNull, dataType);
      }
      // A data type may have an extra prefix character; remove it.
      string trimmedTypeName = (dataType == JsonConstraintDataType.Default) ? typeName : typeName.Substring(1);
      if (trimmedTypeName.Equals(ArrayTypeString, StringComparison.OrdinalIgnoreCase)) {
        // The element type must itself be an array: for ["array", ["doc", "Player"]] the recursive
        // call strips the inner brackets from the shared list, reads doc and Player, and the outer
        // call wraps the resulting DocumentConstraint.
        JsonConstraint arrayType = GetConstraint(tokens);
        if (arrayType == null) {
          return null;
        }
        return new ArrayConstraint(typeName, arrayType, allowNull, dataType);
      } else if (trimmedTypeName.Equals(DocumentTypeString, StringComparison.OrdinalIgnoreCase)) {
        string documentType = GetString(tokens);
        if (documentType == null) {
          return null;
        }
        return new DocumentConstraint(typeName, documentType, allowNull, dataType);
      } else if (trimmedTypeName.Equals(JsonConstraint.StringTypeString, StringComparison.OrdinalIgnoreCase)) {
        // Both bounds are required; GetInt gives -1 when the next token is missing or not an Int,
        // so ["str", 5] fails.
        int min = GetInt(tokens);
        int max = GetInt(tokens);
        if (min < 0 || max < 0) {
          return null;
        }
        return new StringConstraint(typeName, min, max, allowNull, dataType);
      } else if (trimmedTypeName.Equals(CounterTypeString, StringComparison.OrdinalIgnoreCase)) {
        string uniqueName = GetString(tokens);
        if (uniqueName == null) {
          return null;
        }
        return new UidConstraints(typeName, uniqueName, allowNull, dataType);
      }
      // Unknown type names also end here; any tokens still left, such as extra arguments, are
      // ignored.
      return new JsonConstraint(typeName, allowNull, dataType);
    }

    /// <summary>
    /// Removes the first and last tokens in place, so the helpers below read the array's contents
    /// from index zero.
    /// </summary>
    private static bool RemoveArrayTokens(List<JsonTokenCache> tokens) {
      if (tokens == null || tokens.Count < 3) {
        return false;
      }
      JsonTokenCache startToken = tokens[0];
      JsonTokenCache endToken = tokens[tokens.Count - 1];
      if (startToken.token != LitJson.JsonToken.ArrayStart || endToken.token != LitJson.JsonToken.ArrayEnd) {
        return false;
      }
      tokens.RemoveAt(0);
      tokens.RemoveAt(tokens.Count - 1);
      return true;
    }

    /// <summary>
    /// Drops one leading marker character: "#counter" becomes "counter"; names without a marker are
    /// returned unchanged.
    /// </summary>
    public static string GetEscapedType(string typeName) {
      if (typeName.Length > 0) {
        if (typeName[0] == JsonConstraint.DynamicDataCharacter ||
            typeName[0] == JsonConstraint.CachedDataCharacter ||
            typeName[0] == JsonConstraint.SecretDataCharacter) {
          return typeName.Substring(1);
        }
      }
      return typeName;
    }

    /// <summary>
    /// Consumes the next token only when it is an Int; otherwise the list is left untouched.
    /// </summary>
    private static int GetInt(List<JsonTokenCache> tokens) {
      if (tokens.Count == 0) {
        return -1;
      }
      JsonTokenCache token = tokens[0];
      if (token.token != LitJson.JsonToken.Int) {
        return -1;
      }
      tokens.RemoveAt(0);
      return (int)token.value;
    }

    /// <summary>
    /// Consumes the next token only when it is a String; a missing or different token gives null
    /// without removing anything.
    /// </summary>
    private static string GetString(List<JsonTokenCache> tokens) {
      if (tokens.Count == 0) {
        return null;
      }
      JsonTokenCache token = tokens[0];
      if (token.token != LitJson.JsonToken.String) {
        return null;
      }
      tokens.RemoveAt(0);
      return ((string)token.value);
    }

    private static bool IsAllowNull(List<JsonTokenCache> tokens) {
      int count = tokens.Count;
      for (int index=0;index<count;index++) {
        JsonTokenCache token = tokens[index];
        if (token.token == LitJson.JsonToken.String && ((string)token.value).Equals(AllowNullString, StringComparison.OrdinalIgnoreCase)) {
          tokens.RemoveAt(index);
          return true;
        }
      }
      return false;
    }

    public override string ToString() {
      return GetEscapedType(type);
    }
  }
}
