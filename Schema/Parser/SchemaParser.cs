/*
 * Loads a schema file and builds a JsonSchema from it. ParseSchema reads the text and feeds each
 * LitJson token to the BaseParser token handler; when the outermost object closes, the base class
 * calls the overriding Parse with the cached root object. Each object-valued property of the root
 * becomes a JsonDocument, and each token-list property inside it becomes a constraint set through
 * JsonConstraint.GetConstraint. The result is exposed through the Schema property.
 */
using BelsaNex.ClientFramework.Utils;
using BelsaNex.Schema;
using BelsaNex.Schema.Cache;
using BelsaNex.Schema.Constraints;
using LitJson;
using System;
using System.Collections.Generic;
namespace BelsaNex.Schema.Parser {
  public class SchemaParser : BaseParser {
    public JsonSchema Schema { get; set; }
    private List<JsonDocument> documents;

    public SchemaParser() {

    }

    /// <summary>
    /// Each completed root object replaces Schema with a new instance built from a fresh document
    /// list, which is then cleared.
    /// </summary>
    public override void Parse(JsonObjectCache rootObject) {
      if (documents == null) {
        documents = new List<JsonDocument>();
      }
      ParseDocuments(rootObject);
      if (documents != null) {
        Schema = new JsonSchema(documents);
        documents = null;
      }
    }


    private void ParseDocuments(JsonObjectCache cachedObject) {
      List<IKeyValue> keyValueList = cachedObject.GetKeyValues();
      if (keyValueList == null) {
        return;
      }
      int count = keyValueList.Count;
      for (int index = 0; index < count; index++) {
        IKeyValue keyValue = keyValueList[index];
        string key = keyValue.GetKey();
        // Root entries that are not nested objects, such as a top-level string, are skipped.
        JsonObjectCache document = keyValue.GetValue() as JsonObjectCache;
        if (document != null) {
          JsonDocument listItem = new JsonDocument(key);
          documents.Add(listItem);
          ParseDocument(listItem, document);
        }
      }
    }

    private void ParseDocument(JsonDocument document, JsonObjectCache obj) {
      List<IKeyValue> keyValueList = obj.GetKeyValues();
      List<JsonConstraintSet> constraints = new List<JsonConstraintSet>();
      int count = keyValueList.Count;
      for (int index = 0; index < count; index++) {
        // Nested objects inside a document are skipped, and properties whose tokens do not form a
        // valid constraint are dropped rather than failing the document.
        JsonKeyValueCache keyValue = keyValueList[index] as JsonKeyValueCache;
        if (keyValue != null) {
          JsonConstraintSet constraint = GetConstraint(keyValue);
          if (constraint != null) {
            constraints.Add(constraint);
          }
        }
      }
      document.constraints = constraints.ToArray();
    }

    private JsonConstraintSet GetConstraint(JsonKeyValueCache keyValue) {
      string key = keyValue.key;
      JsonConstraint constraint = JsonConstraint.GetConstraint(keyValue.value.GetTokenList());
      if (constraint == null) {
        return null;
      }
      return new JsonConstraintSet(key, constraint);
    }

    /// <summary>
    /// Returns null when the file is missing or cannot be decoded, and also when the JSON is
    /// malformed, in which case the error goes to standard error; if no root object is ever
    /// completed, Schema stays null.
    /// </summary>
    public static JsonSchema ParseSchema(string path) {
      string json = FileUtils.ReadTextFile(path);
      if (json == null) {
        return null;
      }
      JsonReader reader = null;
      JsonSchema schema = null;
      try {
        reader = new JsonReader(json);
        SchemaParser cachedParser = new SchemaParser();
        while (reader.Read()) {
          cachedParser.Parse(reader.Token, reader.Value);
        }
        schema = cachedParser.Schema;
      } catch (JsonException e) {
        System.Console.Error.WriteLine(e.ToString());
      } finally {
        if (reader != null) {
          reader.Close();
        }
      }
      return schema;
    }
  }
}
