/*
 * The visibility groups for labels: normal or highlight.
 */
namespace Signage.LiveData {
   public enum LiveDataLabelVisibilityGroup {
      Normal,
      Highlight
   }
}
