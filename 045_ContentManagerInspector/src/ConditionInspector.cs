/*
 * Reports the condition attached to scheduled content as one reference whose details are a
 * readable form of the condition tree. Inspect handles only ScheduledContent with a non-null
 * Condition. FormatCondition walks BinaryOperation nodes depth-first, and FormatRule renders each
 * leaf rule as text.
 */
using System.Collections.Generic;
using ContentManager.DataModel;
using System.Text;

namespace ContentManager.Inspector
{
	public class ConditionInspector : IInspector
	{
		public List<ComponentReference> Inspect(ILevel node)
		{
			var references = new List<ComponentReference>();

			if(node is ScheduledContent schedule)
			{
				var reference = GetConditions(schedule);
				if(reference != null)
					references.Add(reference);
			}
			return references;
		}

		private static ComponentReference GetConditions(ScheduledContent content)
		{
			if (content.Condition != null)
			{
				return new ComponentReference
				{
					ContentUniqueId = content.UniqueId,
					ReferenceContext = "Condition",
					PrimaryLocationContext = ContextType.Content,
					ContextDetails = FormatCondition(content.Condition)
				};
			}

			return null;
		}

		private static string FormatCondition(BooleanValue condition)
		{
			switch (condition)
			{
				case BinaryOperation binaryOp:
					var sb = new StringBuilder();
					FormatCondition(binaryOp, sb);
					return sb.ToString();
				case EventListFilterRule rule:
					return FormatRule(rule);
			}

			// Any other condition type at the top level gives this fixed text.
			return "Details not available";
		}

		/// <summary>
		/// Only leaf rules are written, one line each, left subtree before right; the operator
		/// joining them is not written, and operands of other types add nothing.
		/// </summary>
		private static void FormatCondition(BinaryOperation binaryOp, StringBuilder sb)
		{
			var left = binaryOp.Left;
			switch (left)
			{
				case BinaryOperation opLeft:
					FormatCondition(opLeft, sb);
					break;
				case EventListFilterRule ruleLeft:
					sb.AppendLine(FormatRule(ruleLeft));
					break;
			}

			var right = binaryOp.Right;
			switch (right)
			{
				case BinaryOperation opRight:
					FormatCondition(opRight, sb);
					break;
				case EventListFilterRule ruleRight:
					sb.AppendLine(FormatRule(ruleRight));
					break;
			}
		}

		private static string FormatRule(EventListFilterRule rule)
		{
			var markup = rule.MarkupData == null ? string.Empty : rule.MarkupData.Text;
			// FieldName is used when set; when it is null or empty the markup text is used, or an
			// empty string if there is no markup.
			var name = string.IsNullOrEmpty(rule.FieldName) ?
				markup : rule.FieldName;
			return $"{name} {rule.SerializableOperator} {rule.Value}";
		}
	}
}
