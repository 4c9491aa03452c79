/*
 * Query value holding fixed text: Value() returns Text unchanged and IsStatic is true.
 * ParseQueryString creates one of these for each query parameter it accepts.
 */
using System;
using System.Xml.Serialization;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	public class DynamicUrlLiteral : DynamicUrlValue
	{

		#region Construction

		public DynamicUrlLiteral() : this(string.Empty) {}

		private string _text = String.Empty;

		public DynamicUrlLiteral(string text)
		{
			this.Text = text;
		}

		#endregion

		#region Properties

		[ExternalProperty("property_literalValue")]
		public virtual string Text
		{
			get => _text;
			// Null is ignored, so Text is never null and Value() never returns null.
			set
			{
				if (value != null)
					_text = value;
			}
		}

		#endregion

		#region DynamicUrlValue Members

		public override string Value()
		{
			return this.Text;
		}

		public override bool IsStatic => true;

        public override void Assign(object source)
		{
            if (ReferenceEquals(this, source))
                return;

			base.Assign(source);
			this.Text = ((DynamicUrlLiteral)source).Text;
		}

		/// <summary>
		/// Compares Text case-sensitively; GetHashCode hashes the same text.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is DynamicUrlLiteral)) return false;
			return (this.Text == ((DynamicUrlLiteral)obj).Text);
		}

		public override int GetHashCode()
		{
            return HashHelper.GetDeterministicHashCode(this.Text);
		}

		#endregion
	}
}
