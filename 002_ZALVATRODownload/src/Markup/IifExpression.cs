/*
 * Picks one of two output expressions by comparing two operand expressions as text. At render
 * time, a new Evaluator resolves both operands against the live data container. String.Compare
 * decides the result, and the chosen output expression is evaluated with the same Evaluator. The
 * result is wrapped as free-form field data and goes through LiveDataEvaluator before the
 * inherited formatting is applied.
 */
using System;
using System.Text;
using ZalvaTro.Download.LiveData;
using ContentManager.DataModel;
using ZalvaTro.Base;

namespace ZalvaTro.Download.Markup
{
	public class IifExpression:SyntaxComponent
	{
		private readonly string _leftOperand;
		private readonly string _rightOperand;
		private readonly IifOperator _operator;
		private readonly string _trueExpression;
		private readonly string _falseExpression;


		/// <summary>
		/// All five parts are kept as unevaluated expression strings. They are resolved on every
		/// call to Value, not here.
		/// </summary>
		public IifExpression(string leftOperand, string rightOperand, IifOperator op, string trueExpression, string falseExpression)
		{
			_leftOperand = leftOperand;
            _rightOperand = rightOperand;
            _operator = op;
			_trueExpression = trueExpression;
			_falseExpression = falseExpression;
		}


		/// <summary>
		/// Produces "left Op right ? true : false", with the operator written as its enum name.
		/// </summary>
		public override string ToString()
		{
			var expression = new StringBuilder();
			expression.Append(_leftOperand);
			expression.Append(' ');
			expression.Append(_operator);
			expression.Append(' ');
			expression.Append(_rightOperand);
			expression.Append(" ? ");
			expression.Append(_trueExpression);
			expression.Append(" : ");
			expression.Append(_falseExpression);
			return expression.ToString();
		}


		public override bool Equals(object obj)
		{
			var iifObj = obj as IifExpression;

			return
				iifObj != null &&
				string.Equals(_leftOperand, iifObj._leftOperand) &&
				string.Equals(_rightOperand, iifObj._rightOperand) &&
				Equals(_operator, iifObj._operator) &&
				string.Equals(_trueExpression, iifObj._trueExpression) &&
				string.Equals(_falseExpression, iifObj._falseExpression);
		}


		/// <summary>
		/// Hashes the same five fields that Equals compares, so equal instances always hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return HashHelper.GetHashCode(_leftOperand, _rightOperand, _operator, _trueExpression, _falseExpression);
		}

        public override string Value(LiveDataContainer container, ref int index)
        {
            FieldData data = Value(container);
            string value = Parsing.LiveDataEvaluator.FieldDataValue(data, container, ref index);
            return FormattedText(value, container);
        }

        private FieldData Value(LiveDataContainer container)
        {
            var eval = new Evaluator();
            // The chosen branch is evaluated only after the comparison, using the same Evaluator
            // instance.
            string outputExpr = EvaluateExpression(eval, container) ? _trueExpression : _falseExpression;
            return new FreeFormTextData { Text = eval.Value(outputExpr, container) };
        }


        private bool EvaluateExpression(Evaluator eval, LiveDataContainer container)
		{
			string leftOperandValue = eval.Value(_leftOperand, container);
			string rightOperandValue = eval.Value(_rightOperand, container);

            if (rightOperandValue != null)
            {
                // Only the right operand loses trailing whitespace. "abc " on the left does not
                // equal "abc" on the right.
                rightOperandValue = rightOperandValue.TrimEnd();
            }

            // The comparison is culture-sensitive text ordering, not numeric. For example, "10"
            // LessThan "9" is true because '1' sorts before '9'. A null operand sorts before any
            // string.
            int comparer = String.Compare(leftOperandValue, rightOperandValue);

			bool ret;

			switch (_operator)
			{
				case IifOperator.Equals:
					ret = comparer == 0;
					break;
				case IifOperator.LessThan:
					ret = comparer < 0;
					break;
				case IifOperator.GreaterThan:
				// Any operator other than Equals and LessThan, including an unlisted value, is
				// treated as GreaterThan.
				default:
					ret = comparer > 0;
					break;
			}

			return ret;
		}
	}
}
