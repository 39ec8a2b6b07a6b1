/*
 * Constraint naming another schema document; it prints as that document's name and adds the name
 * to a dependency list only if it is absent, so repeated references are counted once.
 */
using System;
using System.Collections.Generic;

namespace BelsaNex.Schema.Constraints {
  public class DocumentConstraint : JsonConstraint {
    public string documentType;

    public DocumentConstraint(string type , string documentType, bool allowNull, JsonConstraintDataType dataType) : base(type, allowNull, dataType) {
      this.documentType = documentType;
    }

    public override string ToString() {
      return (documentType);
    }

    public override void GetDependencies(List<string> dependencies) {
      if (dependencies.Contains(documentType) == false) {
        dependencies.Add(documentType);
      }
    }
  }
}
