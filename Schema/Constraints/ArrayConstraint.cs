/*
 * Constraint for an array whose elements follow a nested constraint; it prints as the element type
 * followed by [] and reports the element type's dependencies.
 */
using System.Collections.Generic;
namespace BelsaNex.Schema.Constraints {
  public class ArrayConstraint : JsonConstraint {
    public JsonConstraint arrayType;

    public ArrayConstraint(string type, JsonConstraint arrayType, bool allowNull, JsonConstraintDataType dataType) : base(type, allowNull, dataType) {
      this.arrayType = arrayType;
    }

    public override string ToString() {
      return arrayType + "[]";
    }

    public override void GetDependencies(List<string> dependencies) {
      arrayType.GetDependencies(dependencies);
    }
  }
}
