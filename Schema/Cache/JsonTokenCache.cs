/*
 * One LitJson token kept with its value, so that a property's tokens can be read back later.
 */
namespace BelsaNex.Schema.Cache {
  public class JsonTokenCache {
    public LitJson.JsonToken token;
    public object value;

    public JsonTokenCache(LitJson.JsonToken token, object value) {
      this.token = token;
      this.value = value;
    }
  }
}
