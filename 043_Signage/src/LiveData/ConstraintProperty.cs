/*
 * The edges a layout constraint can apply to: top, left, right and bottom.
 */
namespace Signage.LiveData {
   public enum ConstraintProperty {
      Top,
      Left,
      Right,
      Bottom
   }
}
