namespace ContentManager.DataModel
{
	using System;
	using System.Collections.Generic;
	using ZalvaTro.Base;
	using TextAlignment=ZalvaTro.Base.ContentAlignment;
	using FontStyle=ZalvaTro.Base.FontStyle;

	/// <summary>
	/// Represents a column of event list item data.
	/// </summary>
	/// <remarks>
	///  <para>
	///      Specifies a column within a text table that renders all item data within a
	///      single, row-by-row list. It represents some specific type of data that has
	///      widely varying values for each item in the list, and has a well defined type.
	///  </para>
	/// </remarks>
	[Serializable]
	[System.Xml.Serialization.XmlInclude(typeof(FreeFormItemData))]
	[System.Xml.Serialization.XmlInclude(typeof(MapMarkerData))]
	public abstract class FieldData : BaseLevel, ITextFormatted
	{
		#region Static Fields (1)

		public static readonly TextFormat DefaultTextFieldFormat = new TextFormat("Arial", 11, ZalvaTro.Base.FontStyle.Regular,
			System.Drawing.Color.White, TextAlignment.MiddleLeft);

		#endregion Static Fields

		#region Static Methods (1) 

		/// <summary>
		/// Compares ZIndex values for sorting lists.
		/// </summary>
		/// <param name="a">First operand.</param>
		/// <param name="b">Second operand.</param>
		/// <returns>Relative ordering value.</returns>
		public static int ZIndexComparison(FreeFormItemData a, FreeFormItemData b)
		{
			// Plain subtraction can overflow for extreme ZIndex values, e.g. int.MaxValue minus -1
			// wraps negative.
			return a.ZIndex - b.ZIndex;
		}

		#endregion

		#region Constructors (1)

		/// <summary>
		/// Creates a new instance with default values set.
		/// </summary>
		protected FieldData()
		{
		}

		#endregion Constructors

		#region Properties (29) 


		/// <summary>
		/// Gets/sets the name of the instance.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public override string Name {
			get { return base.Name; }
			set { base.Name = value; }
		}

		/// <summary>
		/// Gets/sets a value indicating whether the user can change the Name.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public override bool NameSpecified { get { return false; } }

		/// <summary>
		/// Gets/sets the display name.
		/// </summary>
		public virtual string DisplayName {
			get { return this._displayName; }
			set { this._displayName = value; }
		}

		/// <summary>
		/// Gets/sets a collection that represents the behaviors exposed for user interactivity over the field.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		[ExternalProperty("property_interactivity")]
		public virtual IEnumerable<InteractiveClickBehavior> ClickBehaviors {
			get { return this._clickBehaviors; }
			set { this.ProcessListChange(this._clickBehaviors, value); }
		}

		/// <summary>
		/// Serialization hint.
		/// </summary>
		[System.Xml.Serialization.XmlArray("ClickBehaviors")]
		public virtual InteractiveClickBehavior[] SerializableClickBehaviors
		{
			get { return new List<InteractiveClickBehavior>(this.ClickBehaviors).ToArray(); }
			set { this.ClickBehaviors = new List<InteractiveClickBehavior>(value); }
		}

		/// <summary>
		/// Gets/sets a value that identifies the text converter for the column - null, if the column does not use one.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		[ExternalProperty("property_converter")]
		public virtual TextConverter Converter {
			// Converter exposes only the first entry of Converters; empty means null.
			get { return this._converters.Count <= 0 ? null : this._converters[0]; }
			// Setting Converter replaces the whole list, so any extra converters are discarded;
			// null clears it.
			set { this.Converters = value == null ? System.Array.Empty<TextConverter>() : new TextConverter[] { value }; }
		}

		/// <summary>
		/// Gets/sets a value that identifies the text converter for the column - empty, if the column does not use one.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual IEnumerable<TextConverter> Converters {
			get { return this._converters; }
			set { this.ProcessListChange(this._converters, value); }
		}

		/// <summary>
		/// Serialization hint.
		/// </summary>
		[System.Xml.Serialization.XmlArray("Converters")]
		public virtual TextConverter[] SerializableConverters
		{
			get { return new List<TextConverter>(this.Converters).ToArray(); }
			set { this.Converters = new List<TextConverter>(value); }
		}

		/// <summary>
		/// Gets/sets the background image URL.
		/// </summary>
		[ExternalProperty("property_backgroundLocation")]
		public virtual DynamicUrl BackgroundUrl {
			get { return this._backgroundUrl; }
			set { this.ProcessChange(ref this._backgroundUrl, value); }
		}

		/// <summary>
		/// Gets/sets the background image URL for highlighted items.
		/// </summary>
		[ExternalProperty("property_highlightedBackgroundLocation")]
		public virtual DynamicUrl HighlightedBackgroundUrl {
			get { return this._highlightedBackgroundUrl; }
			set { this.ProcessChange(ref this._highlightedBackgroundUrl, value); }
		}

		/// <summary>
		/// Gets/sets the overlay image URL.
		/// </summary>
		public virtual DynamicUrl OverlayUrl {
			get { return this._overlayUrl; }
			set { this.ProcessChange(ref this._overlayUrl, value); }
		}

		/// <summary>
		/// Gets/sets the filter expression which indicates that the item should be subject to highlight.
		/// </summary>
		[ExternalProperty("property_highlightFilterExpression")]
		public virtual string HighlightedFilter
		{
			get { return this._highlightedFilter; }
			set { this._highlightedFilter = value; }
		}

		/// <summary>
		/// Assigns a value to Format.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual TextFormat TextFormat
		{
			get { return this.Format; }
			// TextFormat is an alias for Format and shares its storage and change handling.
			set { this.Format = value; }
		}

		/// <summary>
		/// Gets/sets a value that indicates to how the text will be presented given potential paginated form factors of this layout.
		/// </summary>
		[ExternalProperty("property_pagination")]
		public virtual FreeFormItemPagination Pagination
		{
			get { return this._pagination; }
			set { this.ProcessChange(ref this._pagination, value); }
		}

		/// <summary>
		/// Gets/sets a value that describes how the text is presented, using an expression (i.e. specific placeholder form).
		/// </summary>
		[ExternalProperty("property_label")]
		public virtual string Label
		{
			get { return this._label; }
			set { this._label = value; }
		}

		/// <summary>
		/// Gets/sets a value that specifies the font characteristics to display the text.
		/// </summary>
		[ExternalProperty("property_textFormat")]
		public virtual TextFormat Format {
			get { return this._format; }
			set { this.ProcessChange(ref this._format, value); }
		}

		/// <summary>
		/// Gets/sets the value that indicates the horizontal location within the layout.
		/// </summary>
		[ExternalProperty("property_x")]
		public virtual float X {
			get { return this._x; }
			set { this._x = value; }
		}

		/// <summary>
		/// Gets/sets the value that indicates the vertical location within the layout.
		/// </summary>
		[ExternalProperty("property_y")]
		public virtual float Y {
			get { return this._y; }
			set { this._y = value; }
		}

		/// <summary>
		/// Gets/sets the value that indicates its position in z-layering within the media layout.
		/// </summary>
		[ExternalProperty("property_z")]
		public virtual int ZIndex {
			get { return this._zIndex; }
			set { this._zIndex = value; }
		}

		#endregion Properties

		#region Methods (1) 
		/// <summary>
		/// Compares two instances for equality.
		/// </summary>
		/// <param name="obj">The object/instance to compare against.</param>
		/// <returns>A value indicating whether the passed in object/instance is equal to this one.</returns>
		public override bool Equals(object obj)
		{
			FieldData model = obj as FieldData;
			if (model == null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// Equality covers layout position, z-order, converters, behaviors, visuals and text;
			// Name is not compared.
			return this.X.Equals(model.X) && this.Y.Equals(model.Y)
				&& (this.ZIndex.Equals(model.ZIndex) && EqualsHelpers.ListEquals(this.ClickBehaviors, model.ClickBehaviors)
				&& EqualsHelpers.ListEquals(this.Converters, model.Converters) && EqualsHelpers.ObjectEquals(this.BackgroundUrl, model.BackgroundUrl)
				&& EqualsHelpers.ObjectEquals(this.DisplayName, model.DisplayName) && EqualsHelpers.ObjectEquals(this.Format, model.Format)
				&& EqualsHelpers.ObjectEquals(this.HighlightedBackgroundUrl, model.HighlightedBackgroundUrl)
				&& EqualsHelpers.ObjectEquals(this.HighlightedFilter, model.HighlightedFilter) && EqualsHelpers.ObjectEquals(this.Label, model.Label)
				&& EqualsHelpers.ObjectEquals(this.OverlayUrl, model.OverlayUrl) && EqualsHelpers.ObjectEquals(this.Pagination, model.Pagination));
		}

		/// <summary>
		/// Gets a hash value based on unique characteristics of the instance.
		/// </summary>
		/// <returns>The object/instance's hash code.</returns>
		public override int GetHashCode()
		{
			// Hash uses the same members as Equals so equal fields give equal hashes.
			return this.X.GetHashCode() ^ this.Y.GetHashCode() ^ this.ZIndex.GetHashCode() ^ EqualsHelpers.ListGetHashCode(this.ClickBehaviors)
			       ^ EqualsHelpers.ListGetHashCode(this.Converters) ^ EqualsHelpers.ObjectGetHashCode(this.BackgroundUrl)
			       ^ EqualsHelpers.ObjectGetHashCode(this.DisplayName) ^ EqualsHelpers.ObjectGetHashCode(this.Format)
			       ^ EqualsHelpers.ObjectGetHashCode(this.HighlightedBackgroundUrl) ^ EqualsHelpers.ObjectGetHashCode(this.HighlightedFilter)
			       ^ EqualsHelpers.ObjectGetHashCode(this.Label) ^ EqualsHelpers.ObjectGetHashCode(this.OverlayUrl)
			       ^ EqualsHelpers.ObjectGetHashCode(this.Pagination);
		}

		#endregion Methods

		#region Assignment

		/// <summary>
		/// Sets own values as specified in source.
		/// </summary>
		/// <param name="source">Source to assign data from.</param>
		public override void Assign(object source)
		{
			if (ReferenceEquals(this, source))
				return;

			base.Assign(source);

			// The source must be a FieldData; X, Y and ZIndex are plain value copies regardless of
			// Cloning.
			FieldData model = (FieldData)source;
			this.BackgroundUrl = this.Cloning ? this.Clone(model.BackgroundUrl) : model.BackgroundUrl;
			this.ClickBehaviors = this.Cloning ? this.CloneEnumerable(model.ClickBehaviors) : model.ClickBehaviors;
			this.Converters = this.Cloning ? this.CloneEnumerable(model.Converters) : model.Converters;
			this.DisplayName = model.DisplayName;
			this.Format = this.Cloning ? this.Clone(model.Format) : model.Format;
			this.HighlightedBackgroundUrl = this.Cloning ? this.Clone(model.HighlightedBackgroundUrl) : model.HighlightedBackgroundUrl;
			this.HighlightedFilter = model.HighlightedFilter;
			this.Label = model.Label;
			this.OverlayUrl = this.Cloning ? this.Clone(model.OverlayUrl) : model.OverlayUrl;
			this.Pagination = this.Cloning ? this.Clone(model.Pagination) : model.Pagination;
			this.X = model.X;
			this.Y = model.Y;
			this.ZIndex = model.ZIndex;
		}

		#endregion

		#region Methods (1)

		// Protected Methods (1)

		/// <summary>
		/// Gets an enumeration of all dependent, persistent objects.
		/// </summary>
		/// <value>Read-only, defaults to minimum implementation, may return empty enumerable but not null.</value>
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				List<ILevel> result = new List<ILevel>(base.DependentPersistentItems);

				if (this.BackgroundUrl != null)
					result.Add(this.BackgroundUrl);
				if (this.Format != null)
					result.Add(this.Format);
				if (this.HighlightedBackgroundUrl != null)
					result.Add(this.HighlightedBackgroundUrl);
				if (this.OverlayUrl != null)
					result.Add(this.OverlayUrl);
				if (this.Pagination != null)
					result.Add(this.Pagination);

				return result;
			}
		}

		#endregion Methods

		#region Fields (9)

		IList<InteractiveClickBehavior> _clickBehaviors = new List<InteractiveClickBehavior>();

		private IList<TextConverter> _converters = new List<TextConverter>();
		private DynamicUrl _backgroundUrl;
		private DynamicUrl _highlightedBackgroundUrl;
		private DynamicUrl _overlayUrl;
		private float _x;
		private float _y;
		private FreeFormItemPagination _pagination;
		private int _zIndex;
		private string _displayName;
		private string _highlightedFilter;
		private string _label;
		/// <summary>
		/// Each instance gets its own copy of the shared default format so editing one field's
		/// format never changes DefaultTextFieldFormat.
		/// </summary>
		private TextFormat _format = (TextFormat)DefaultTextFieldFormat.Clone();

		#endregion Fields
	}
}
