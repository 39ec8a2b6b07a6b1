using LitJson;
namespace BelsaNex.Schema.Parser {
  /// <summary>
  /// Takes the tokens of a JsonReader one at a time, in reading order.
  /// </summary>
  public interface IJsonParser {
    void Parse(JsonToken token, object value);
  }
}
