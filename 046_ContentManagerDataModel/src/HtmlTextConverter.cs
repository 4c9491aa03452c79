/*
 * A TextConverter variant that carries a single setting, the preferred browser kind, which starts
 * as Builtin. Equality, hashing and Assign all work from that one value, and Assign passes the
 * source to the base converter before copying it.
 */
using System;
using static Logging;
using ContentManager.Util;
using ZalvaTro.Base;
using System.Xml.Serialization;


namespace ContentManager.DataModel
{
	/// <summary>
	/// Identifies a browser widget used when displaying an HTML page.
	/// </summary>
	[ExternalProperty(120)]
	public class HtmlTextConverter : TextConverter
	{
		#region Member Variables

		private BrowserKind _preferredBrowser = BrowserKind.Builtin;

		#endregion

		#region Exposed Properties

		[ExternalProperty("property_preferredBrowser")]
		public virtual BrowserKind PreferredBrowser
		{
			get { return _preferredBrowser; }
			set
			{
				_preferredBrowser = value;
			}
		}
		#endregion

		#region ILevel Members
		public override bool Equals(object obj)
		{
			var other = obj as HtmlTextConverter;
			if (other is null) return false;
			if (ReferenceEquals(this, obj)) return true;

			// Equality looks only at PreferredBrowser, and GetHashCode hashes that same value, so
			// equal converters always hash alike.
			return PreferredBrowser.Equals(other.PreferredBrowser);
		}

		public override int GetHashCode()
		{
			return PreferredBrowser.GetHashCode();
		}

		public override void Assign(Object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				var otherObj = (HtmlTextConverter)source;
				PreferredBrowser = otherObj.PreferredBrowser;
			}
		}
		#endregion
	}
}
