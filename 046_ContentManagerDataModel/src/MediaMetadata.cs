namespace ContentManager.DataModel {
	using System;
	using ZalvaTro.Base;
	using ZalvaTro.Contracts;

	/// <summary>Metadata holder.</summary>
	public class MediaMetadata : ICloneable {
		#region Variables

		/// <summary>Backing variable for <see cref="Duration"/></summary>
		private TimeSpan _duration;

		/// <summary>Backing variable for <see cref="Height"/></summary>
		private int _height;

		/// <summary>Backing variable for <see cref="Width"/></summary>
		private int _width;
		#endregion

		#region MediaMetadata Members

		/// <summary>Video duration.</summary>
		[ExternalProperty("property_duration", ExternalPropertyAttribute.TabType.General, false, 100, "duration")]
		[System.Xml.Serialization.XmlIgnore]
		public virtual TimeSpan Duration {
			get { return (_duration); }
			set { _duration = value; }
		} // Duration()

		/// <summary>Video duration in ticks. Only used for serialization.</summary>
		public virtual long DurationTicks {
			// The duration round-trips through ticks because Duration itself is XmlIgnore'd. For
			// example, 1 second is 10,000,000 ticks.
			get { return (_duration.Ticks); }
			set { _duration = TimeSpan.FromTicks(value); }
		} // DurationTicks

		/// <summary>Video height.</summary>
		[ExternalProperty("property_height", ExternalPropertyAttribute.TabType.General, false, 100, "dimensions")]
		public virtual int Height {
			get { return (_height); }
			set { _height = value; }
		} // Height()

		/// <summary>Video width.</summary>
		[ExternalProperty("property_width", ExternalPropertyAttribute.TabType.General, false, 100, "dimensions")]
		public virtual int Width {
			get { return (_width); }
			set { _width = value; }
		} // Width()

		#endregion

		#region ICompareToSupport.Equals Members

		/// <summary>CompareTo() equiavalent.</summary>
		public override bool Equals(object obj) {
			if(!(obj is MediaMetadata metadata)) { return (false); }
			if(object.ReferenceEquals(this,obj)) { return (true); }

			// Compares the backing field directly. The result is the same as comparing Duration
			// because the getter returns the field unchanged.
			bool retVal = (this._duration == metadata._duration) &&
						(this.Height == metadata.Height) &&
						(this.Width == metadata.Width);

			return (retVal);
		} // Equals()

		/// <summary>Serves as a hash function for this object.</summary>
		/// <seealso cref="object.GetHashCode()"></seealso>
		public override int GetHashCode() {
			return (HashHelper.GetHashCode(Duration, Height, Width));
		} // GetHashCode()

		#endregion

		#region ICloneable Members

		/// <summary>Creates an identical copy of the current object.</summary>
		public virtual object Clone() {
			// All of the members are value types, so a memberwise copy is a full deep copy.
			MediaMetadata clone = new MediaMetadata {
				Duration = this.Duration,
				Height = this.Height,
				Width = this.Width
			};

			return (clone);
		} // Clone()

		#endregion
	} // MediaMetadata
} // ContentManager.DataModel
