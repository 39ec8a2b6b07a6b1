/*
 * Common view of a parsed entry: a property name paired with its cached value.
 */
namespace BelsaNex.Schema.Cache {
  public interface IKeyValue {
    string GetKey();
    object GetValue();
  }
}
