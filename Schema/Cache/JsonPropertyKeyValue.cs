/*
 * Holds a property name with its JSON text; the complexity comparer orders these by the name.
 */
namespace BelsaNex.Schema.Cache {
  public class JsonPropertyKeyValue {
    public readonly string name;
    public readonly string json;

    public JsonPropertyKeyValue(string name, string json) {
      this.name = name;
      this.json = json;
    }
  }
}
