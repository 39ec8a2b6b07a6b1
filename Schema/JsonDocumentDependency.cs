/*
 * One link in a dependency chain: the document names found at that step, with the list created on
 * first add.
 */
using System.Collections.Generic;
namespace BelsaNex.Schema {
  public class JsonDocumentDependency {
    public List<string> dependencies;

    public JsonDocumentDependency() {

    }

    public void AddDependency(string dependency) {
      if (dependencies== null) {
        dependencies = new List<string>();
      }
      dependencies.Add(dependency);
    }
  }
}
