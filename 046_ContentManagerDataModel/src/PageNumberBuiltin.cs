using System;
using ZalvaTro.Base;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Stores information relevant to producing the current page number
	/// when querying a page page file. This is done by specifying a PageNumber in some component.
	/// </summary>
	public class PageNumberBuiltin : FieldDataBuiltin
    {
        #region PageNumberBuiltin Variables

		/// <summary>
		/// Zero means no offset. Negative values are accepted.
		/// </summary>
		private int _offset = 0;

        #endregion

        #region PageNumberBuiltin Constants

        /// <summary>
        /// Reference name of the current page number in IWffRenderContext.RenderData, and self.PageNumberKey.
        /// </summary>
        public const String CurrentPageKey = "_CurrentPage";

        #endregion
        #region PageNumberBuiltin Properties

		/// <summary>
		/// The value to offset the page number with.
		/// </summary>
		[ExternalProperty("property_pageOffset")]
		public virtual int Offset
		{
			get { return _offset; }
			set
			{
				_offset = value;
			}
		}
        #endregion

		#region DetailValue Overrides
		public override string Description
		{
			get { return "[Page number]"; }
		}
		#endregion


		#region ILevel members

		public PageNumberBuiltin() : base() { }

		/// <summary>
		/// Only Offset is compared. Base-class state is not part of equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as PageNumberBuiltin;
			return (other != null)
				? (Offset == other.Offset)
				: false;
		}

		public override int GetHashCode()
		{
			return Offset.GetHashCode();
		}

		public override void Assign(Object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				// The cast throws when source is not a PageNumberBuiltin.
				Offset = ((PageNumberBuiltin)source).Offset;
			}
		}

  		public override object Clone()
 		{
     		// The clone copies only Offset. All other state starts at its defaults.
     		return new PageNumberBuiltin() { Offset = Offset };
 		}

		#endregion

	}
}
