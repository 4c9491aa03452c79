/*
 * Ways to seek live data: by a field's name and value, or by page.
 */
namespace Signage.LiveData {
   public enum SeekOperation {
      FieldNameValue,
      FirstPage,
      LastPage,
      PrevPage,
      NextPage,
      PageNumber
   }
}
