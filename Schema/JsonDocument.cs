/*
 * One named schema document holding the constraint set for each property. GetConstraintSet finds a
 * set by exact, case-sensitive key and returns the first match; GetDependencies gathers the
 * document names referenced by all constraints and returns null instead of an empty list.
 */
using BelsaNex.Schema.Constraints;
using System;
using System.Collections.Generic;
namespace BelsaNex.Schema {
  public class JsonDocument {
    public string name;
    public JsonConstraintSet[] constraints;

    public JsonDocument(string name) {
      this.name = name;
    }

    public JsonConstraintSet GetConstraintSet(string name) {
      if (constraints == null) {
        return null;
      }
      for (int index=0;index<constraints.Length;index++) {
        JsonConstraintSet constraint = constraints[index];
        if (constraint.key.Equals(name)) {
          return constraint;
        }
      }
      return null;
    }

    public List<string> GetDependencies() {
      List<string> list = new List<string>();
      for (int index = 0; index < constraints.Length; index++) {
        constraints[index].constraint.GetDependencies(list);
      }
      return (list.Count > 0) ? list : null;
    }
  }
}
