/*
 * Markup component holding expression text. Value evaluates the text with an NCalc evaluator from
 * Parsing, which must have a factory registered, then applies the optional Format. Equality and
 * hash depend only on the text.
 */
using System;

namespace ZalvaTro.Download.Markup
{
    public class NCalcExpression : SyntaxComponent
    {
        private string Text { get; }

		public NCalcExpression(string text)
        {
            Text = text;
        }

        public override bool Equals(object obj)
        {
            return (obj is NCalcExpression ncalc) && string.Equals(Text, ncalc.Text);
        }

        public override int GetHashCode()
        {
            return Text?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return Text;
        }

        public override string Value(LiveData.LiveDataContainer container, ref int index)
        {
            var evaluator = Parsing.CreateNCalcEvaluator();
            var calculated = evaluator.Value(Text, container);
            // Resets the caller's shared index to 0 for the components that follow.
            index = 0;
            return FormattedText(calculated, container);
        }
    }
}
