namespace BelsaNex.Schema.Cache {
  /// <summary>
  /// A key whose value is every non-object token read after it, array brackets included.
  /// </summary>
  public class JsonKeyValueCache : IKeyValue {
    public string key;
    /// <summary>
    /// The list of tokens that make up the value of this key.
    /// </summary>
    public JsonValueCache value;

    public JsonKeyValueCache(string key) {
      this.key = key;
      this.value = new JsonValueCache();
    }

    public string GetKey() {
      return key;
    }

    public object GetValue() {
      return value;
    }
  }
}
