using System.Collections.Generic;
namespace BelsaNex.Schema.Cache {
  /// <summary>
  /// This stores an object of key value pairs. {}
  /// </summary>
  public class JsonObjectCache {
    /// <summary>
    /// Entries keep reading order. A repeated key adds a second entry instead of replacing the
    /// first.
    /// </summary>
    private List<IKeyValue> keyValues;

    public JsonObjectCache() {
      keyValues = new List<IKeyValue>();
    }

    public void Add(IKeyValue keyValue) {
      this.keyValues.Add(keyValue);
    }

    public List<IKeyValue> GetKeyValues() {
      return this.keyValues;
    }
  }
}
