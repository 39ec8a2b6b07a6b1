using System.Collections.Generic;
namespace BelsaNex.Schema.Cache {
  /// <summary>
  /// This stores a list of tokens and values.
  /// </summary>
  public class JsonValueCache {
    /// <summary>
    /// Kept in reading order. JsonConstraint.GetConstraint removes from this list, so it parses
    /// only once.
    /// </summary>
    private List<JsonTokenCache> tokens;

    public JsonValueCache() {
      tokens = new List<JsonTokenCache>();
    }

    public void Add(LitJson.JsonToken token, object obj) {
      tokens.Add(new JsonTokenCache(token, obj));
    }

    public List<JsonTokenCache> GetTokenList() {
      return this.tokens;
    }
  }
}
