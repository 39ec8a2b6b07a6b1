/*
 * Kind of data a constraint marks, chosen by the type name's first character.
 */
namespace BelsaNex.Schema.Constraints {
  public enum JsonConstraintDataType {
    Default, Dynamic, Cached, Secret
  }
}
