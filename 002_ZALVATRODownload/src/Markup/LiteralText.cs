/*
 * Holds fixed text that renders as-is, ignoring live data. Equality and hashing follow the text,
 * with a null text hashing to 0.
 */
using ZalvaTro.Download.LiveData;
using ContentManager.DataModel;

namespace ZalvaTro.Download.Markup
{
	public class LiteralText:SyntaxComponent
	{
		private string Text { get; }

		public LiteralText(string value)
		{
			this.Text = value;
		}


		public override bool Equals(object obj)
		{
			var literal = obj as LiteralText;
			return literal != null && string.Equals(this.Text, literal.Text);
		}


		public override int GetHashCode()
		{
            return (this.Text == null) ? 0 : this.Text.GetHashCode();
		}


		public override string ToString()
		{
			return this.Text;
		}


        /// <summary>
        /// Leaves index unchanged and does not read container.
        /// </summary>
        public override string Value(LiveDataContainer container, ref int index)
        {
            return this.Text;
        }
    }
}
