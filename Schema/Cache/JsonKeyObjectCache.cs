/*
 * Pairs a property name with a nested object, so an inner object keeps the key it was found under.
 */
namespace BelsaNex.Schema.Cache {
  public class JsonKeyObjectCache : IKeyValue {
    public string key;
    public JsonObjectCache value;

    public JsonKeyObjectCache(string key, JsonObjectCache value) {
      this.key = key;
      this.value = value;
    }

    public string GetKey() {
      return key;
    }

    public object GetValue() {
      return value;
    }
  }
}
