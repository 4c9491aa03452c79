namespace ContentManager.DataModel {
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Globalization;
	using System.Linq;
	using ContentManager.Util;
	using ZalvaTro.Base;
	using ZalvaTro.Contracts;

	/// <summary>You-Are-Here-Marker properties holder.</summary>
	[Serializable]
	public class YouAreHereMarkerProperties : BaseLevel {
		#region Variables

		/// <summary>Default value for <see cref="BeginDiameter"/></summary>
		private int _beginDiameter = 10;

		/// <summary>Default value for <see cref="EndDiameter"/></summary>
		private int _endDiameter = 120;

		/// <summary>Default value for <see cref="BeginThickness"/></summary>
		private int _beginThickness = 6;

		/// <summary>Default value for <see cref="EndThickness"/></summary>
		private int _endThickness = 20;

		/// <summary>Default value for <see cref="RingSpacing"/></summary>
		private int _ringSpacing = 46;

		/// <summary>Default value for <see cref="RingsPerIteration"/></summary>
		private int _ringsPerIteration = 5;

		/// <summary>Default value for <see cref="Duration"/></summary>
		private int _duration = 2500;

		/// <summary>Default value for <see cref="Alphas"/></summary>
		private int[] _alphas = { 40, 80, 120, 160, 160, 100, 0 };

		/// <summary>Default value for <see cref="BeginRingColor"/></summary>
		private Color _beginRingColor = Color.LightSalmon;

		/// <summary>Default value for <see cref="EndRingColor"/></summary>
		private Color _endRingColor = Color.Red;

		/// <summary>Default value for <see cref="OutlineColor"/></summary>
		private Color _outlineColor = Color.White;

		/// <summary>Default value for <see cref="TextFormat"/></summary>
		private TextFormat _textFormat = new TextFormat("Tahoma", 9f, ZalvaTro.Base.FontStyle.Bold, Color.Red, ZalvaTro.Base.ContentAlignment.MiddleCenter);

		/// <summary>Default value for <see cref="IsAnimated"/></summary>
		private bool _isAnimated = true;

		/// <summary>Default value for <see cref="DefaultText"/></summary>
		private string _defaultText = string.Concat("YOU ARE", Environment.NewLine, "HERE");

		/// <summary>Default value for <see cref="IterationInterval"/></summary>
		private int _iterationInterval;

		/// <summary>Backing variable for <see cref="Label"/></summary>
		private string _label;
		#endregion

		#region YouAreHereMarkerProperties Members

		/// <summary>The diameter where the the you-are-here-marker expansion animation begins.</summary>
		public virtual int BeginDiameter {
			get { return (_beginDiameter); }
			// Negative values are ignored rather than rejected, so the previous diameter stays in
			// place without any error.
			set { if(value >= 0) { _beginDiameter = value; } }
		} // BeginDiameter()

		/// <summary>The diameter where the the you-are-here-marker expansion animation ends.</summary>
		public virtual int EndDiameter {
			get { return (_endDiameter); }
			// Only a value larger than the current begin diameter is accepted. Set BeginDiameter
			// first, because raising it later is not checked against EndDiameter.
			set { if(value > _beginDiameter) { _endDiameter = value; } }
		} // EndDiameter()

		/// <summary>The ring thickness where the the you-are-here-marker ring thickness animation
		///	begins.
		///	</summary>
		public virtual int BeginThickness {
			get { return (_beginThickness); }
			set { _beginThickness = value; }
		} // BeginThickness()

		/// <summary>The ring thickness where the the you-are-here-marker ring thickness animation
		///	ends.
		/// </summary>
		public virtual int EndThickness {
			get { return (_endThickness); }
			set { _endThickness = value; }
		} // EndThickness()

		/// <summary>The distance between the rings of the you-are-here-marker.</summary>
		public virtual int RingSpacing {
			get { return (_ringSpacing); }
			set { _ringSpacing = value; }
		} // RingSpacing()

		/// <summary>The number of rings to simoultaneously use per animation
		///	iteration.
		/// </summary>
		public virtual int RingsPerIteration {
			get { return (_ringsPerIteration); }
			set { _ringsPerIteration = value; }
		} // RingsPerIteration()

		/// <summary>How long each ring should last.</summary>
		public virtual int Duration {
			get { return (_duration); }
			set { _duration = value; }
		} // Duration

		/// <summary>How long each iteration should last.</summary>
		public virtual int IterationInterval {
			get { return (_iterationInterval); }
			// Zero and negative values are ignored. The field starts at 0, though, so the getter
			// returns 0 until a positive value is assigned.
			set { if(value > 0) { _iterationInterval = value; } }
		} // IterationInterval

		/// <summary>A list of 7 values representing alpha values per ring</summary>
		public virtual Int32[] Alphas {
			get { return (_alphas); }
			// A null or empty array is ignored and the previous alphas are kept. There is no check
			// that the array holds seven entries.
			set { if(((value != null) && (value.Length > 0))) { _alphas = value; } }
		} // Alphas()

		/// <summary>Not intended for anything but DB serialization/deserialization
		///	purposes.
		/// </summary>
		/// <seealso cref="Alphas"></seealso>
		public virtual string DbSerializableAlphas {
			// Writes the alphas as invariant-culture integers joined by commas, e.g. { 40, 80, 0 }
			// becomes "40,80,0".
			get {
				System.Text.StringBuilder sb = new System.Text.StringBuilder();

				for(int i = 0;i < _alphas.Length;i++) {
					if(i > 0) { sb.Append(','); }
					sb.Append(_alphas[i].ToString(CultureInfo.InvariantCulture));
				} // for

				return (sb.ToString());
			}
			// Unlike Alphas, this setter accepts null or an empty string and stores an empty
			// array. Any malformed token throws, and the array built so far is left partly filled.
			set {
				if(string.IsNullOrEmpty(value)) {
					_alphas = new Int32[0];
				} else {
					string[] list = value.Split(',');

					_alphas = new Int32[list.Length];

					for(int i = 0;i < list.Length;i++) {
						_alphas[i] = Int32.Parse(list[i], CultureInfo.InvariantCulture);
					} // for
				} // if
			}
		} // DbSerializableAlphas()

		/// <summary>The color of the ring at the begin diameter.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual Color BeginRingColor {
			get { return (_beginRingColor); }
			set { _beginRingColor = value; }
		} // BeginRingColor()

		/// <summary>The color of the ring at the begin diameter.</summary>
		[System.Xml.Serialization.XmlElement("BeginRingColor")]
		public virtual string BeginRingColorHtml {
			// Colors are stored in XML as text through these *Html properties, and the Color
			// properties themselves are XmlIgnore'd.
			get { return (Forms.ColorToText(BeginRingColor)); }
			set { this.BeginRingColor = Forms.ColorFromText(value); }
		} // BeginRingColorHtml()

		/// <summary>The color of the ring at the end diameter.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual Color EndRingColor {
			get { return (_endRingColor); }
			set { _endRingColor = value; }
		} // EndRingColor()

		/// <summary>The color of the ring at the end diameter.</summary>
		[System.Xml.Serialization.XmlElement("EndRingColor")]
		public virtual string EndRingColorHtml {
			get { return (Forms.ColorToText(EndRingColor)); }
			set { this.EndRingColor = Forms.ColorFromText(value); }
		} // EndRingColorHtml()

		/// <summary>The color of the outline.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual Color OutlineColor {
			get { return (_outlineColor); }
			set { _outlineColor = value; }
		} // OutlineColor()

		/// <summary>The color of the outline.</summary>
		[System.Xml.Serialization.XmlElement("OutlineColor")]
		public virtual string OutlineColorHtml {
			get { return (Forms.ColorToText(OutlineColor)); }
			set { this.OutlineColor = Forms.ColorFromText(value); }
		} // OutlineColorHtml()

		/// <summary>The label format.</summary>
		[ExternalProperty("property_textFormat")]
		public virtual TextFormat TextFormat {
			get { return (_textFormat); }
			// Null is ignored, so a format that has been set can never be cleared.
			set { if(value != null) { this.ProcessChange(ref _textFormat, value); } }
		} // TextFormat()

		/// <summary>Whether or not the you-are-here-marker should appear animated.</summary>
		public virtual bool IsAnimated {
			get { return (_isAnimated); }
			set { _isAnimated = value; }
		} // IsAnimated

		/// <summary>The text used when the marker can't be retrieved from the wayfinding
		///	locations.
		/// </summary>
		public virtual string DefaultText {
			get { return (_defaultText); }
			set {
				if(value == null) {
					_defaultText = string.Empty;
				} else {
					// Longer text throws an ArgumentException, whereas null is turned into an
					// empty string.
					if(value.Length > 40) { throw new ArgumentException("Marker text must be at most 40 characters long."); }

					_defaultText = value;
				} // if
			}
		} // DefaultText

		/// <summary>The source of the marker text.</summary>
		[ExternalProperty("property_label")]
		public virtual string Label {
			get { return (_label); }
			set { _label = value; }
		} // Label

		#endregion

		#region ICompareToSupport.Equals Members

		/// <summary>CompareTo() equiavalent.</summary>
		/// <seealso cref="ContentManager.DataModel.BaseLevel.Equals(object)"></seealso>
		public override bool Equals(object obj) {
			if(!(obj is YouAreHereMarkerProperties props)) { return (false); }
			if(object.ReferenceEquals(this,obj)) { return (true); }

			// Compares every scalar and reference property first. The alphas are then compared
			// element by element, because arrays only have reference equality.
			bool retVal = ((IsAnimated == props.IsAnimated) &&
						   (BeginDiameter == props.BeginDiameter) &&
						   (BeginRingColor.Equals(props.BeginRingColor)) &&
						   (BeginThickness == props.BeginThickness) &&
						   (Duration == props.Duration) &&
						   (EndDiameter == props.EndDiameter) &&
						   (EndRingColor.Equals(props.EndRingColor)) &&
						   (EndThickness == props.EndThickness) &&
						   (IterationInterval == props.IterationInterval) &&
						   (OutlineColor.Equals(props.OutlineColor)) &&
						   (RingSpacing == props.RingSpacing) &&
						   (RingsPerIteration == props.RingsPerIteration) &&
						   (EqualsHelpers.ObjectEquals(DefaultText,props.DefaultText)) &&
						   (EqualsHelpers.ObjectEquals(TextFormat,props.TextFormat)) &&
						   (EqualsHelpers.ObjectEquals(Label,props.Label)));

			if((Alphas == null) && (props.Alphas != null)) { retVal = false; }
			if((Alphas != null) && (props.Alphas == null)) { retVal = false; }

			// Both arrays are known to be non-null here, since the mismatched-null cases above
			// have already set retVal to false.
			if(retVal && (Alphas != null)) {
				retVal &= (Alphas.Length == props.Alphas.Length);
				for(int i = 0;retVal && (i < Alphas.Length);i++) {
					if(!Alphas[i].Equals(props.Alphas[i])) {
						retVal = false;
						break;
					} // if
				} // for
			} // if

			return (retVal);
		} // Equals()

		/// <summary>Serves as a hash function for this object.</summary>
		/// <seealso cref="ContentManager.DataModel.BaseLevel.GetHashCode()"></seealso>
		public override int GetHashCode() {
			var items = new List<object> {
				IsAnimated,
				BeginDiameter,
				BeginRingColor,
				BeginThickness,
				Duration,
				EndDiameter,
				EndRingColor,
				EndThickness,
				IterationInterval,
				OutlineColor,
				RingSpacing,
				RingsPerIteration,
				TextFormat,
				DefaultText,
				Label
			};
			// Each alpha value is added to the hash input, so two objects that are equal element
			// by element get equal hashes, matching Equals.
			if (Alphas is not null) {
				items = items.Concat(Alphas.Select(a => (object)a)).ToList();
			}
			return HashHelper.GetHashCode(items);
		} // GetHashCode()

		#endregion

		#region ICloneable.Assign Members

		/// <summary>Assigns properties of the content specified to the content.</summary>
		/// <seealso cref="BaseLevel.Assign(object)"></seealso>
		public override void Assign(object source) {
			if(!object.ReferenceEquals(this,source)) {
				base.Assign(source);

				YouAreHereMarkerProperties props = (YouAreHereMarkerProperties)source;

				IsAnimated = props.IsAnimated;
				// These go through the property setters. DefaultText throws if the source holds
				// more than 40 characters, and EndDiameter is checked against the BeginDiameter
				// value that is current at that moment. BeginDiameter is assigned after it, so if
				// the source's EndDiameter is not above this object's existing BeginDiameter, it
				// is dropped.
				DefaultText = props.DefaultText;
				// When cloning, the arrays and formats are deep-copied so that the clone does not
				// share mutable state with the source.
				Alphas = (Cloning ? this.Clone(props.Alphas) : props.Alphas);
				BeginDiameter = props.BeginDiameter;
				BeginRingColor = props.BeginRingColor;
				BeginThickness = props.BeginThickness;
				Duration = props.Duration;
				EndDiameter = props.EndDiameter;
				EndRingColor = props.EndRingColor;
				EndThickness = props.EndThickness;
				IterationInterval = props.IterationInterval;
				OutlineColor = props.OutlineColor;
				RingSpacing = props.RingSpacing;
				RingsPerIteration = props.RingsPerIteration;
				TextFormat = (Cloning ? this.Clone(props.TextFormat) : props.TextFormat);
				Label = props.Label;
			} // if
		} // Assign()

		#endregion

		#region BaseLevel Overrides

		/// <summary>Returns a list of persistent items that depends on this item as
		///	defined by the source.
		/// </summary>
		protected override System.Collections.Generic.IList<ILevel> DependentPersistentItems {
			get {
				System.Collections.Generic.List<ILevel> retVal = new System.Collections.Generic.List<ILevel>(base.DependentPersistentItems);

				// The text format is a separate persistent item, so it is reported as a dependent
				// when it exists.
				if(TextFormat != null) { retVal.Add(TextFormat); }

				return retVal;
			}
		} // DependentPersistentItems

		#endregion
	} // YouAreHereMarkerProperties
} // ContentManager.DataModel
