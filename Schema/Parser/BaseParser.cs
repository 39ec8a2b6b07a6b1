using BelsaNex.Schema.Cache;
using LitJson;
using System.Collections.Generic;
namespace BelsaNex.Schema.Parser {
  /// <summary>
  /// Builds a tree of JsonObjectCache from JsonReader tokens and passes each outermost object to
  /// Parse once it closes.
  /// </summary>
  public abstract class BaseParser : IJsonParser {
    private Stack<JsonObjectCache> objectStack;
    /// <summary>
    /// The key and entry that were current when each open object began.
    /// </summary>
    private Stack<KeyValuePair<string, JsonKeyValueCache>> parentValues;
    private JsonKeyValueCache keyValueObject;
    private string key;

    public BaseParser() {
      objectStack = new Stack<JsonObjectCache>();
      parentValues = new Stack<KeyValuePair<string, JsonKeyValueCache>>();
    }

    public abstract void Parse(JsonObjectCache rootObject);

    public void Parse(JsonToken token, object value) {
      if (token == JsonToken.ObjectStart) {
        BeginObject(token, value);
        return;
      } else if (token == JsonToken.ObjectEnd) {
        EndObject(token, value);
        return;
      } else if (objectStack.Count > 0) {
        ParseObject(token, value);
      }
    }

    private void ParseObject(JsonToken token, object value) {
      if (token == JsonToken.PropertyName && value != null) {
        // A property name ends the previous value, so the following tokens start a fresh entry.
        key = ((string)value);
        keyValueObject = null;
        return;
      }
      JsonObjectCache obj = objectStack.Peek();
      if (keyValueObject == null) {
        keyValueObject = (new JsonKeyValueCache(key));
        obj.Add(keyValueObject);
      }
      keyValueObject.value.Add(token, value);
    }

    /// <summary>
    /// Pushes a new object onto a stack. All tokens that are added are added
    /// to this object until EndObject is called.
    /// </summary>
    private void BeginObject(JsonToken token, object value) {
      JsonObjectCache obj = new JsonObjectCache();
      // A nested object is attached under the most recent property name. The root has no parent
      // and is only pushed.
      if (objectStack.Count > 0 && key != null) {
        objectStack.Peek().Add(new JsonKeyObjectCache(key, obj));
      }
      parentValues.Push(new KeyValuePair<string, JsonKeyValueCache>(key, keyValueObject));
      objectStack.Push(obj);
    }

    private void EndObject(JsonToken token, object value) {
      if (objectStack.Count > 0) {
        JsonObjectCache obj = objectStack.Pop();
        // The tokens after an inner object belong again to the value that holds it, as in an
        // array of objects.
        KeyValuePair<string, JsonKeyValueCache> parent = parentValues.Pop();
        key = parent.Key;
        keyValueObject = parent.Value;
        // Only the outermost object triggers Parse, since inner ones are already linked into their
        // parent.
        if (obj != null && objectStack.Count == 0) {
          Parse(obj);
        }
      }
    }
  }
}
