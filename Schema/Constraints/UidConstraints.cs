/*
 * Counter constraint that carries the unique name given after the counter type.
 */
namespace BelsaNex.Schema.Constraints {
  public class UidConstraints : JsonConstraint {
    public string uniqueName;

    public UidConstraints(string type, string uniqueName, bool allowNull, JsonConstraintDataType dataType) : base(type, allowNull, dataType) {
      this.uniqueName = uniqueName;
    }
  }
}
