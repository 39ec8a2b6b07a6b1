/*
 * Constraint for a string with minimum and maximum lengths, both read as non-negative integers by
 * JsonConstraint.GetConstraint; ToString shows the two bounds.
 */
using System;
namespace BelsaNex.Schema.Constraints {
  public class StringConstraint : JsonConstraint {
    public int minLength;
    public int maxLength;

    public StringConstraint(string type, int minLength, int maxLength, bool allowNull, JsonConstraintDataType dataType) : base(type, allowNull, dataType) {
      this.minLength = minLength;
      this.maxLength = maxLength;
    }

    public override string ToString() {
      return "String (" + minLength + ", " + maxLength + ")";
    }
  }
}
