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
	[Serializable]
	public class FreeFormItemPaginationManual : FreeFormItemPagination
	{
		#region Member Variables

        private string _backText = "Back";
        private PaginationTextPosition _backTextPosition = PaginationTextPosition.LowerLeft;
        private TextFormat _backTextFormat = new TextFormat("Arial", 9, ZalvaTro.Base.FontStyle.Bold, Color.Black, ZalvaTro.Base.ContentAlignment.MiddleCenter);
        private string _nextText = "Next";
        private PaginationTextPosition _nextTextPosition = PaginationTextPosition.LowerRight;
        private TextFormat _nextTextFormat = new TextFormat("Arial", 9, ZalvaTro.Base.FontStyle.Bold, Color.Black, ZalvaTro.Base.ContentAlignment.MiddleCenter);
        private PaginationAnimation _animation;
        /// <summary>
        /// Stored in milliseconds, so the default of 2 * 1000 is two seconds.
        /// </summary>
        private int _animationDuration = 2 * 1000; // 2 Seconds.

		#endregion

        #region Properties

        /// <summary>
        ///  Text to be displayed on the button that navigates to the previous page.
        /// </summary>
        [ExternalProperty("property_backText")]
        public virtual string BackText
        {
            get { return _backText; }
            set
			{
                _backText = value;
            }
        }
       
        /// <summary>
        /// Placement of the text on the button that navigates to the previous page.
        /// </summary>
        [ExternalProperty("property_backTextPosition")]
        [XmlIgnore]
		public virtual PaginationTextPosition BackTextPosition
    	{
            get { return _backTextPosition; }
            set
			{
                _backTextPosition = value;
            }
        }

		/// <summary>
		/// This string mirrors BackTextPosition for XML, because the enum property itself is
		/// ignored by the serializer. An unknown name read back falls to LowerLeft through
		/// EnumUtils.Convert.
		/// </summary>
		[XmlElement("BackTextPosition")]
		public virtual string SerializableBackTextPosition
		{
			get { return BackTextPosition.ToString(); }
			set { BackTextPosition = EnumUtils.Convert( this, value, PaginationTextPosition.LowerLeft ); }
		}

        /// <summary>
        /// Text formating to be used when displaying the text on the button that navigates to the previous page.
        /// </summary>
        [ExternalProperty("property_backTextFormat")]
        public virtual TextFormat BackTextFormat
        {
            get { return _backTextFormat; }
            set
            {
                // A null format is dropped and the current one is kept, so BackTextFormat is never
                // null after construction.
                if (value != null)
                    ProcessChange(ref _backTextFormat, value);
            }
        }

        /// <summary>
        ///  Text to be displayed on the button that navigates to the next page.
        /// </summary>
        [ExternalProperty("property_nextText")]
        public virtual string NextText
        {
            get { return _nextText; }
            set
			{
                _nextText = value;
            }
        }

        /// <summary>
        /// Placement of the text on the button that navigates to the next page.
        /// </summary>
        [ExternalProperty("property_nextTextPosition")]
        [XmlIgnore]
        public virtual PaginationTextPosition NextTextPosition
        {
            get { return _nextTextPosition; }
            set
			{
                _nextTextPosition = value;
            }
        }

		/// <summary>
		/// This string mirrors NextTextPosition for XML. An unknown name read back falls to
		/// LowerRight.
		/// </summary>
		[XmlElement("NextTextPosition")]
		public virtual string SerializableNextTextPosition
		{
			get { return NextTextPosition.ToString(); }
			set { NextTextPosition = EnumUtils.Convert( this, value, PaginationTextPosition.LowerRight ); }
		}

        /// <summary>
        /// Text formating to be used when displaying the text on the button that navigates to the next page.
        /// </summary>
        [ExternalProperty("property_nextTextFormat")]
        public virtual TextFormat NextTextFormat
        {
            get { return _nextTextFormat; }
            set
            {
                // A null is ignored here, as with BackTextFormat, so the format cannot be cleared
                // to null.
                if (value != null)
                    ProcessChange(ref _nextTextFormat, value);
            }
        }

        /// <summary>
        /// Animation to run when changing between pages.
        /// </summary>
        [ExternalProperty("property_paginationAnimation")]
        [XmlIgnore]
		public virtual PaginationAnimation Animation
        {
            get { return _animation; }
            set
            {
                _animation = value;
            }
        }

		/// <summary>
		/// This string mirrors Animation for XML. An unknown name read back falls to
		/// PaginationAnimation.None.
		/// </summary>
		[XmlElement("Animation")]
		public virtual string SerializableAnimation
		{
			get { return Animation.ToString(); }
			set { Animation = EnumUtils.Convert( this, value, PaginationAnimation.None); }
		}

        /// <summary>
        /// The amount of time the animation should take when transitioning between pages.
        /// </summary>		
		[ExternalProperty("property_paginationAnimationDuration")]
        public virtual int AnimationDuration
        {
            get { return _animationDuration; }
            set
            {
                // A negative duration throws rather than being clamped. Zero is accepted.
                if (value < 0)
                    throw new ArgumentException("Duration value must be non-negative, not " + value + ".");
                _animationDuration = value;
            }
        }

        /// <summary>
        /// A list of the fundamental persistable items that compose the current object.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Starts from the base list so the two text formats are added to what the base
                // class already persists.
                var components = new List<ILevel>(base.DependentPersistentItems);
                if (BackTextFormat != null) components.Add(BackTextFormat);
                if (NextTextFormat != null) components.Add(NextTextFormat);
                return components;
            }
        }
        #endregion

        #region ILevel Members
	   	/// <summary>
	   	/// Only the fields declared here are compared; base-class state is not checked. Texts and
	   	/// formats compare as equal when both sides are null.
	   	/// </summary>
	   	public override bool Equals(object obj)
		{
			var other = obj as FreeFormItemPaginationManual;
			if (other is null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			return Animation.Equals(other.Animation)
			       && AnimationDuration.Equals(other.AnimationDuration)
			       && BackTextPosition.Equals(other.BackTextPosition)
			       && NextTextPosition.Equals(other.NextTextPosition)
			       && (BackText?.Equals(other.BackText) ?? other.BackText is null)
			       && (NextText?.Equals(other.NextText) ?? other.NextText is null)
			       && (BackTextFormat?.Equals(other.BackTextFormat) ?? other.BackTextFormat is null)
			       && (NextTextFormat?.Equals(other.NextTextFormat) ?? other.NextTextFormat is null)
				;
		}

		public override int GetHashCode()
		{
			// XOR of the field hashes keeps this consistent with Equals: equal objects give equal
			// hashes. Null texts and formats add nothing to the hash.
			var hash = Animation.GetHashCode()
			        ^ AnimationDuration.GetHashCode()
			        ^ BackTextPosition.GetHashCode()
			        ^ NextTextPosition.GetHashCode()
				;

			if (BackText != null) hash ^= BackText.GetHashCode();
			if (NextText != null) hash ^= NextText.GetHashCode();
			if (BackTextFormat != null) hash ^= BackTextFormat.GetHashCode();
			if (NextTextFormat != null) hash ^= NextTextFormat.GetHashCode();
			return hash;
		}

		/// <summary>
		/// Assigning an object to itself is skipped. The cast throws if source is not a
		/// FreeFormItemPaginationManual.
		/// </summary>
		public override void Assign(Object source)
        {
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				var otherObj = (FreeFormItemPaginationManual)source;
				BackText = otherObj.BackText;
				BackTextPosition = otherObj.BackTextPosition;
				// When cloning, the format is copied so the two objects do not share one
				// TextFormat instance. Otherwise the same reference is shared.
				BackTextFormat = (Cloning ? Clone(otherObj.BackTextFormat) : otherObj.BackTextFormat);
				NextText = otherObj.NextText;
				NextTextPosition = otherObj.NextTextPosition;
				NextTextFormat = (Cloning ? Clone(otherObj.NextTextFormat) : otherObj.NextTextFormat);
				Animation = otherObj.Animation;
				// This goes through the setter, so a negative duration in the source throws here.
				AnimationDuration = otherObj.AnimationDuration;
			}
        }
	    #endregion
	}
}
