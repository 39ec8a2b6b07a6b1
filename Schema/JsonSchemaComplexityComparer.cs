/*
 * Sorts schema documents, property entries and mold offsets by the dependency-chain length the
 * schema computes for the document of the same name. Complexity for every document is computed
 * once, on the first comparison, and kept for the comparer's lifetime, so schema changes made
 * after that are not reflected.
 */
using BelsaNex.ClientUnity.Data.Parser;
using BelsaNex.Schema.Cache;
using System;
using System.Collections.Generic;
namespace BelsaNex.Schema {
  /// <summary>
  /// Orders documents, properties or mold offsets by schema complexity, ascending, or descending
  /// when reverse is set.
  /// </summary>
  public class JsonSchemaComplexityComparer : IComparer<JsonPropertyKeyValue>, IComparer<JsonDocument>, IComparer<MoldOffset> {
    private readonly JsonSchema schema;
    private readonly bool reverse;
    private int[] documentComplexity;

    public JsonSchemaComplexityComparer(JsonSchema schema, bool reverse) {
      this.schema = schema;
      this.reverse = reverse;
      if (schema == null) {
        throw new ArgumentNullException("Schema cannot be null");
      }
    }

    public int Compare(JsonDocument x, JsonDocument y) {
      if (reverse) {
        return GetComplexity(y.name).CompareTo(GetComplexity(x.name));
      } else {
        return GetComplexity(x.name).CompareTo(GetComplexity(y.name));
      }
    }

    public int Compare(JsonPropertyKeyValue x, JsonPropertyKeyValue y) {
      if (reverse) {
        return GetComplexity(y.name).CompareTo(GetComplexity(x.name));
      } else {
        return GetComplexity(x.name).CompareTo(GetComplexity(y.name));
      }
    }

    public int Compare(MoldOffset x, MoldOffset y) {
      if (reverse) {
        return GetComplexity(y.name).CompareTo(GetComplexity(x.name));
      } else {
        return GetComplexity(x.name).CompareTo(GetComplexity(y.name));
      }
    }

    /// <summary>
    /// Looks up the document by exact name and returns the complexity at its index; an unknown name
    /// gets int.MaxValue, so it sorts last in ascending order and first when reversed.
    /// </summary>
    private int GetComplexity(string documentName) {
      if (documentComplexity == null) {
        documentComplexity = schema.GetComplexity();
      }
      List<JsonDocument> documents = schema.GetDocuments();
      int count = documents.Count;
      for (int index = 0; index < count; index++) {
        if (documents[index].name.Equals(documentName)) {
          return documentComplexity[index];
        }
      }
      return int.MaxValue;
    }
  }
}
