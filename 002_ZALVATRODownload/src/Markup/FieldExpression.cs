/*
 * Evaluates a reference to a named field, either as a single value at the current row index or,
 * when join text is set, as all of the field's values formatted and joined with that text. A null
 * join text marks the single form, and CreateJoin defaults the text to "|".
 */
using ContentManager.DataModel;
using ZalvaTro.Download.LiveData;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ZalvaTro.Download.Markup
{
   public class FieldExpression : SyntaxComponent
   {
      public string FieldName { get; }
      private string JoinText { get; }
      /// <summary>
      /// JoinText is null only for expressions made by CreateField, so this separates the two
      /// forms.
      /// </summary>
      private bool IsMultiple
      {
         get { return JoinText != null; }
      }

      private FieldExpression(string fieldName, string joinText)
      {
         FieldName = fieldName ?? throw new ArgumentNullException(nameof(fieldName));
         JoinText = joinText;
      }

      /// <summary>
      /// Gives the field name, then the join text in parentheses for the joined form, for example
      /// Name(|).
      /// </summary>
      public override string ToString()
      {
         var s = new System.Text.StringBuilder();
         s.Append(FieldName);
         if (JoinText != null)
         {
            s.Append('(');
            s.Append(JoinText);
            s.Append(')');
         }
         return s.ToString();
      }

      public override int GetHashCode()
      {
         return ZalvaTro.Base.HashHelper.GetHashCode(FieldName, JoinText);
      }

      public override bool Equals(object obj)
      {
         var fe = obj as FieldExpression;
         return fe != null && string.Equals(FieldName, fe.FieldName) && string.Equals(JoinText, fe.JoinText);
      }

      public static FieldExpression CreateField(string fieldName)
      {
         return new FieldExpression(fieldName, null);
      }

      public static FieldExpression CreateJoin(string fieldName)
      {
         return CreateJoin(fieldName, null);
      }

      public static FieldExpression CreateJoin(string fieldName, string joinText)
      {
         return new FieldExpression(fieldName, joinText ?? "|");
      }

      public override string Value(LiveDataContainer container, ref int index)
      {
         var data = new FreeFormFieldData { FieldName = FieldName };
         if (IsMultiple)
         {
            // Each value is formatted on its own before joining, so values a and b with "|" give
            // "a|b"; the index is neither read nor moved in this form.
            return string.Join(JoinText, ZalvaTro.Download.LiveData.LiveDataEvaluator.FieldDataAllValues(data, container).Select((value)=>FormattedText(value, container)));
         }
         else
         {
            // A missing value becomes an empty string before formatting, so the result is never
            // null from this side.
            string value = Parsing.LiveDataEvaluator.FieldDataValue(data, container, ref index) ?? string.Empty;
            return FormattedText(value, container);
         }
      }
   }
}
