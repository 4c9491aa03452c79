using System;
using ZalvaTro.Base;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Stores information relevant to producing the current row number within
	/// a list as used when data-binding. This is done by specifying a RowNumber
	/// in some data-bound component, such as an image Element.
	/// </summary>
	public class RowNumberBuiltin : FieldDataBuiltin
    {
		#region Implementation

		private int _offset = 0;
		private bool _isRelativeToCurrentIndex = false;

		/// <summary>
		/// The value to offset the row number with.
		/// </summary>
		[ExternalProperty("property_rowOffset")]
		public virtual int Offset
		{
			get { return _offset; }
			set
			{
				_offset = value;
			}
		}

		/// <summary>
		/// If this is set to true, then the associated component is only interested in the index
		/// that it is returned in the context of a banded member with a MaximumQueryResults value.
		/// </summary>
		[XmlIgnore]
		public virtual bool IsRelativeToCurrentIndex
		{
			// Not serialized to XML, so this resets to false after a round trip.
			get { return _isRelativeToCurrentIndex; }
			set { _isRelativeToCurrentIndex = value; }
		}

        #region Object Overrides
        public override string Description
		{
			// The description changes with this flag: "[Band number]" when it is set, otherwise
			// "[Row number]".
			get { return (_isRelativeToCurrentIndex ? "[Band number]" : "[Row number]"); }
		}
		#endregion
		#endregion

		#region ILevel members

		public RowNumberBuiltin() : base() { }

		public override bool Equals(object obj)
		{
			var other = obj as RowNumberBuiltin;
			if (other is null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// Both Offset and the relative flag must match. The flag counts even though it is not
			// serialized.
			return Offset == other.Offset
					&& (IsRelativeToCurrentIndex == other.IsRelativeToCurrentIndex);
		}

		public override int GetHashCode()
		{
			return HashHelper.GetHashCode( Offset, IsRelativeToCurrentIndex );
		}

		public override void Assign(Object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				// The cast throws when source is not a RowNumberBuiltin.
				var otherObj = (RowNumberBuiltin)source;
				Offset = otherObj.Offset;
				IsRelativeToCurrentIndex = otherObj.IsRelativeToCurrentIndex;
			}
		}
		#endregion

	}
}
