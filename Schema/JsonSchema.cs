using System;
using System.Collections.Generic;
namespace BelsaNex.Schema {
  public class JsonSchema {
    private List<JsonDocument> documents;

    public JsonSchema(List<JsonDocument> documents) {
      this.documents = documents;
    }

    public List<JsonDocument> GetDocuments() {
      return this.documents;
    }

    /// <summary>
    /// Does a linear, case-sensitive search and returns the first match, so a later document with
    /// the same name is never returned.
    /// </summary>
    public JsonDocument GetDocument(string name) {
      if (name == null) {
        return null;
      }
      int count = documents.Count;
      for (int index = 0; index < count; index++) {
        JsonDocument document = documents[index];
        if (name.Equals(document.name)) {
          return document;
        }
      }
      return null;
    }

    /// <summary>
    /// Returns null both for an unknown name and for a document with no links.
    /// </summary>
    public List<string> GetDependencies(string documentName) {
      int count = documents.Count;
      for (int index = 0; index < count; index++) {
        JsonDocument document = documents[index];
        if (document.name.Equals(documentName)) {
          return document.GetDependencies();
        }
      }
      return null;
    }

    /// <summary>
    /// Returns the complexity level of each document.
    /// Smaller numbers mean the documents have a fewer dependencies.
    /// </summary>
    public int[] GetComplexity() {
      // One list is reused for every document. GetDependencyComplexity clears it before each use.
      List<JsonDocumentDependency> chain = new List<JsonDocumentDependency>();
      int count = documents.Count;
      // Each complexity[i] belongs to documents[i] by position.
      int[] complexity = new int[count];
      for (int index = 0; index < count; index++) {
        JsonDocument document = documents[index];
        complexity[index] = GetDependencyComplexity(chain, this, document);
      }
      return complexity;
    }

    /// <summary>
    /// Returns the linked list count of dependencies for a document.
    /// Schema: A depends on [B, C,D,E]
    /// Schema: B depends on [F, E]
    /// If A is the document, then the chain will contain 2 links.
    /// A is linked to [B, C, D, E], then to [F]
    /// </summary>
    public static int GetDependencyComplexity(List<JsonDocumentDependency> reusableList, JsonSchema schema, JsonDocument document) {
      // Without the clear, counts from earlier documents would add up.
      reusableList.Clear();
      MapDependencies(reusableList, schema, document);
      return reusableList.Count;
    }

    /// <summary>
    /// Each visited document that contributes new names appends one link, so A -&gt; [B, C] with B
    /// -&gt; [D] and C -&gt; [E] gives 3, not a depth. A name is added once per chain, which also
    /// ends cycles. A name with no matching document reaches here as null and is ignored.
    /// </summary>
    private static void MapDependencies(List<JsonDocumentDependency> dependencyChain, JsonSchema schema, JsonDocument document) {
      if (document == null) {
        return;
      }
      List<string> dependencies = document.GetDependencies();
      if (dependencies == null) {
        return;
      }
      JsonDocumentDependency documentDependency = null;
      for (int index=0;index<dependencies.Count;index++) {
        string dependency = dependencies[index];
        // A document cannot have itself as a dependency.
        // A dependency cannot already be in the chain.
        if (dependency.Equals(document.name) == false  && IsAddedToDependencyChain(dependencyChain, dependency) == false) {
          // The link is created only when needed, so a document that adds nothing new does not
          // lengthen the chain.
          if (documentDependency == null) {
            documentDependency = new JsonDocumentDependency();
            dependencyChain.Add(documentDependency);
          }
          documentDependency.AddDependency(dependency);
        }
      }
      if (documentDependency != null && documentDependency.dependencies != null) {
        for (int index=0;index< documentDependency.dependencies.Count;index++) {
          // If B has two dependencies F, E
          // they will be placed at the same link in the chain.
          // Schema: B depends on [F, E]
          string nextDependency = documentDependency.dependencies[index];
          // Children are walked only after every direct dependency is recorded. This way a sibling
          // already listed, like E under A, is not added again through B.
          MapDependencies(dependencyChain,schema, schema.GetDocument(nextDependency));
        }
      }
    }

    private static bool IsAddedToDependencyChain(List<JsonDocumentDependency> dependencyChain, string dependency) {
      for (int index=0;index<dependencyChain.Count;index++) {
        JsonDocumentDependency chain= dependencyChain[index];
        if (chain.dependencies != null) {
          if (chain.dependencies.Contains(dependency)) {
            return true;
          }
        }
      }
      return false;
    }
  }
}
