/*
 * Binds a property key to its constraint; ToString appends the data type in parentheses only when
 * it is not Default, e.g. "score = counter (Cached)".
 */
namespace BelsaNex.Schema.Constraints {
  public class JsonConstraintSet {
    public string key;
    public JsonConstraint constraint;

    public JsonConstraintSet(string key, JsonConstraint constraint) {
      this.key = key;
      this.constraint = constraint;
    }

    public override string ToString() {
      return key + " = " + constraint + ((constraint.dataType != JsonConstraintDataType.Default) ? " (" + constraint.dataType + ")" : "");
    }
  }
}
