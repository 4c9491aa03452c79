/*
 * Text data for a scrolling index over query results, adding a scroll orientation and the name of
 * the field to scroll through. A new instance starts with instructional text. Orientation
 * round-trips through XML as a string, with HorizontalScroll as the conversion fallback. Both
 * added values join the inherited equality, hashing and copying.
 */
using System;
using ZalvaTro.Base;
using static Logging;
using ContentManager.Util;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Identifies a text area used to display and allow scrolling through a large database query.
	/// </summary>
	public class QuickIndexData : FreeFormTextData
    {
		#region Member Variables
        public const string DisplayFieldName = "Quick Index";
		private ScrollOrientation _orientation;
		private String _fieldName;
		#endregion

		#region Constructor
		public QuickIndexData() : base()
		{
			Text = "Touch and drag to scroll";
		}

		#region Properties
		/// <summary>
		/// Direction in which the index scrolls.
		/// </summary>
		[ExternalProperty("property_scrollOrientation")]
		[XmlIgnore]
		public virtual ScrollOrientation Orientation
		{
			get { return _orientation; }
			set
			{
				_orientation = value;
			}
		}

		[XmlElement("Orientation")]
		public virtual string SerializableOrientation
		{
			get { return Orientation.ToString(); }
			set { Orientation = EnumUtils.Convert( this, value, ScrollOrientation.HorizontalScroll); }
		}

		/// <summary>
		/// The name of the display field to scroll through.
		/// </summary>
		[ExternalProperty("property_quickIndexFieldName")]
		public virtual String FieldName
		{
			get { return _fieldName; }
			set
			{
				_fieldName = value;
			}
		}

		#endregion

		#region TextData Members
        public override bool Equals(object obj)
        {
			var other = obj as QuickIndexData;
			if (other is null) return false;

			return base.Equals(obj)
				   && ZalvaTro.Base.EqualsHelpers.ObjectEquals(FieldName, other.FieldName)
				   && (Orientation == other.Orientation);
        }

        public override int GetHashCode()
        {
		    return base.GetHashCode()
		           ^ Orientation.GetHashCode()
		           ^ ZalvaTro.Base.EqualsHelpers.ObjectGetHashCode(FieldName);
        }

		public override void Assign(Object source)
        {
    		// base.Assign runs for every source, including this object itself, because there is no
    		// reference check here. FreeFormTextData.Assign turns the self case into a no-op for
    		// the inherited part.
    		base.Assign(source);
			if (source is not null)
			{
				// A source of another type still has its inherited data copied above, but
				// Orientation and FieldName are then left unchanged.
				var otherObj = source as QuickIndexData;
				if (otherObj is not null)
				{
					Orientation = otherObj.Orientation;
					FieldName = otherObj.FieldName;
				}
			}
        }

        #endregion
        #endregion
    }
}
