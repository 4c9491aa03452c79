using System;
using System.Collections.Generic;
using System.Drawing;
using ZalvaTro.Base;
using ContentManager.Util;
using static Logging;
using ContentManager.DataModel;
using System.Xml;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Defines a single pagination item.
	/// </summary>
	public class FreeFormItemPaginationOverflow : FreeFormItemPagination
	{
        #region Memeber Variables
        /// <summary>
        /// These defaults match the manual pagination back button: "More" text, lower left, Arial 9
        /// bold black.
        /// </summary>
        private string _overflowText = "More";
        private PaginationTextPosition _overflowTextPosition = PaginationTextPosition.LowerLeft;
        private TextFormat _overflowTextFormat = new TextFormat("Arial", 9, ZalvaTro.Base.FontStyle.Bold, Color.Black, ZalvaTro.Base.ContentAlignment.MiddleCenter);
		#endregion

		#region Properties
        /// <summary>
        /// Text to be displayed on the button that navigates to the next overflow page.
        /// </summary>
        [ExternalProperty("property_overflowText")]
        public virtual string OverflowText
        {
            get { return _overflowText; }
            set
			{
                _overflowText = value;
            }
        }

        /// <summary>
        /// Placement of the text on the button that navigates to the next overflow page.
        /// </summary>
        [ExternalProperty("property_overflowTextPosition")]
        [XmlIgnore]
		public virtual PaginationTextPosition OverflowTextPosition
        {
            get { return _overflowTextPosition; }
            set
			{
                _overflowTextPosition = value;
            }
        }

		/// <summary>
		/// This string mirrors OverflowTextPosition for XML. An unknown name read back falls to
		/// LowerLeft.
		/// </summary>
		[XmlElement("OverflowTextPosition")]
		public virtual string SerializableOverflowTextPosition
		{
			get { return OverflowTextPosition.ToString(); }
			set { OverflowTextPosition = EnumUtils.Convert( this, value, PaginationTextPosition.LowerLeft); }
		}


        /// <summary>
        /// Text formating to be used when displaying the text on the button that navigates to the next overflow page.
        /// </summary>
        [ExternalProperty("property_overflowTextFormat")]
        public virtual TextFormat OverflowTextFormat
        {
            get { return _overflowTextFormat; }
            set
            {
                // A null is ignored, so OverflowTextFormat keeps its previous value and is not
                // cleared.
                if (value != null)
                    ProcessChange(ref _overflowTextFormat, value);
            }
        }
		#endregion

        #region ILevel Members
		/// <summary>
		/// Only the overflow fields are compared. Base-class state and the exact runtime type
		/// beyond this cast are not checked.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as FreeFormItemPaginationOverflow;
			if (other is null) return false;
			if (ReferenceEquals(this, obj)) return true;

			return OverflowTextPosition.Equals(other.OverflowTextPosition)
			       && EqualsHelpers.ObjectEquals(OverflowText, other.OverflowText)
			       && EqualsHelpers.ObjectEquals(OverflowTextFormat, other.OverflowTextFormat);
		}

		/// <summary>
		/// EqualsHelpers is used on the nullable members so that a null text or format still hashes
		/// without throwing.
		/// </summary>
		public override int GetHashCode()
		{
			return OverflowTextPosition.GetHashCode()
			       ^ EqualsHelpers.ObjectGetHashCode(OverflowText)
			       ^ EqualsHelpers.ObjectGetHashCode(OverflowTextFormat);
		}

		/// <summary>
		/// Self-assignment is a no-op. The cast throws for any other source type.
		/// </summary>
		public override void Assign(Object source)
        {
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				var otherObj = (FreeFormItemPaginationOverflow)source;
				OverflowText  = otherObj.OverflowText;
				OverflowTextPosition = otherObj.OverflowTextPosition;
				// When cloning, the format is copied rather than shared between the two objects.
				OverflowTextFormat = (Cloning ? Clone(otherObj.OverflowTextFormat) : otherObj.OverflowTextFormat);
			}
        }

        /// <summary>
        /// A list of the fundamental persistable items that compose the current object.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // The base components come first, then the overflow format when it is set.
                var components = new List<ILevel>(base.DependentPersistentItems);
                if (OverflowTextFormat != null) components.Add(OverflowTextFormat);
                return components;
            }
        }
		#endregion
	}
}
