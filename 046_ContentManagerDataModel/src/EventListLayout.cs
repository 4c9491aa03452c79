namespace ContentManager.DataModel
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Serialization;
	using ContentManager.Util;
	using ZalvaTro.Base;

	/// <summary>
	/// Defines the visual media for a resource event list.
	/// </summary>
	/// <remarks>
	/// 	<para>
	/// 		Represents a visual list of resource events (i.e. showtimes) sequentially presented
	/// 		within a specified time period. It includes specifications for the layout of all
	/// 		text that aggregately compose the list and any additional
	/// 		media (background/pagination). It also defines transition rules that affect how the list
	/// 		appears after a given amount of time has elapsed.
	/// 	</para>
	/// </remarks>
	[Serializable]
	[XmlInclude(typeof(TabularEventListLayout))]
	[XmlInclude(typeof(FreeFormEventListLayout))]
	public abstract class EventListLayout : BaseLevel
	{
		#region Constructors (1)

		/// <summary>
		/// Creates a new instance with default values set.
		/// </summary>
		protected EventListLayout()
		{
		}

		#endregion Constructors

		#region Properties (20)


		/// <summary>
		/// Gets/sets the name of the instance.
		/// </summary>
		[XmlIgnore]
		public override string Name {
			get { return base.Name; }
			set { base.Name = value; }
		}

		/// <summary>
		/// Gets/sets a collection that represents the data a layout can display for each item.
		/// </summary>
		///<value>Collection, contents may be modified but not removed, may be empty, may contain duplicates, but must not contain null items or rows with null values (row may be empty).</value>
		[XmlIgnore]
		[ExternalProperty("property_itemData")]
		public virtual IEnumerable<FieldData> ItemData {
			get { return this._itemData; }
			// Setting replaces the contents of the existing backing list rather than the list
			// object itself, so callers holding the enumerable returned by the getter keep seeing
			// current contents.
			set { this.ProcessListChange(this._itemData, value); }
		}

		/// <summary>
		/// Gets/sets a collection that represents any title text a layout can display for the list as a whole.
		/// </summary>
		///<value>Collection, contents may be modified but not removed, may be empty, may contain duplicates, but must not contain null items or rows with null values (row may be empty).</value>
		[XmlIgnore]
		[ExternalProperty("property_headerData")]
		public virtual IEnumerable<FreeFormItemData> TitleData {
			get { return this._titleData; }
			set { this.ProcessListChange(this._titleData, value); }
		}

		/// <summary>
		/// Serialization hint.
		/// </summary>
		[XmlArray("TitleData")]
		public virtual FreeFormItemData[] SerializableTitleData
		{
			// XmlSerializer needs a concrete array, so the getter copies the live list; editing
			// the returned array never changes the layout.
			get { return new List<FreeFormItemData>(this.TitleData).ToArray(); }
			// Deserialization funnels through TitleData so the incoming items pass through the
			// same list change handling as any other assignment.
			set { this.TitleData = new List<FreeFormItemData>(value); }
		}

		/// <summary>
		/// Gets/sets a collection that represents any footer text a layout can display for the list as a whole.
		/// </summary>
		///<value>Collection, contents may be modified but not removed, may be empty, may contain duplicates, but must not contain null items or rows with null values (row may be empty).</value>
		[XmlIgnore]
		[ExternalProperty("property_footerData")]
		public virtual IEnumerable<FreeFormItemData> FooterData {
			get { return this._footerData; }
			set { this.ProcessListChange(this._footerData, value); }
		}

		/// <summary>
		/// Serialization hint.
		/// </summary>
		[XmlArray("FooterData")]
		public virtual FreeFormItemData[] SerializableFooterData
		{
			get { return new List<FreeFormItemData>(this.FooterData).ToArray(); }
			// Same copy-in, copy-out pattern as SerializableTitleData.
			set { this.FooterData = new List<FreeFormItemData>(value); }
		}

		/// <summary>
		/// Gets/sets a value that specifies the height in pixels of the title banner at the top of
		/// the list - must be equal to or greater than zero.
		/// </summary>
		[ExternalProperty("property_headerHeight")]
		public virtual int TitleHeight {
			get { return this._titleHeight; }
			set { this._titleHeight = value; }
		}

		/// <summary>
		/// Gets/sets a value that specifies the height in pixels of the gap that separating the
		/// title banner from the list - must be equal to or greater than zero.
		/// </summary>
		[ExternalProperty("property_titleGapHeight")]
		public virtual int TitleGapHeight {
			get { return this._titleGapHeight; }
			set { this._titleGapHeight = value; }
		}

		/// <summary>
		/// Gets/sets a value that specifies the width in pixels of the left margin - must
		/// be equal to or greater than zero.
		/// </summary>
		[ExternalProperty("property_leftMargin")]
		public virtual int LeftMargin {
			get { return this._leftMargin; }
			set { this._leftMargin = value; }
		}

		/// <summary>
		/// Gets/sets a value that specifies the width in pixels of the right margin - must be
		/// equal to or greater than zero.
		/// </summary>
		[ExternalProperty("property_rightMargin")]
		public virtual int RightMargin {
			get { return this._rightMargin; }
			set { this._rightMargin = value; }
		}

		/// <summary>
		/// Gets/sets a value that specifies the height in pixels of the footer area reserved in the bottom
		/// of the media player's output area - if greater than zero, all lists using layout with be scrunched
		/// to occupy the reserved space - must be equal to or greater than zero.
		/// </summary>
		[ExternalProperty("property_footerHeight")]
		public virtual int FooterHeight {
			get { return this._footerHeight; }
			set { this._footerHeight = value; }
		}

		/// <summary>
		/// Gets/sets a collection that represents the bands used to group items in an event list classed by
		/// layouts.
		/// </summary>
		[XmlIgnore]
		[ExternalProperty("property_groupByBands")]
		public virtual IEnumerable<EventListBand> GroupByBands {
			get { return this._groupByBands; }
			set { this.ProcessListChange(this._groupByBands, value); }
		}

		/// <summary>
		/// Serialization hint.
		/// </summary>
		[XmlArray("GroupByBands")]
		public virtual EventListBand[] SerializableGroupByBands
		{
			get { return new List<EventListBand>(this.GroupByBands).ToArray(); }
			// Same copy-in, copy-out pattern as SerializableTitleData.
			set { this.GroupByBands = new List<EventListBand>(value); }
		}

		/// <summary>
		/// Gets/sets a value that specifies the destination path the background (including any extension but
		/// excluding a drive or UNC prefix).
		/// </summary>
		public virtual string BackgroundPath {
			get {
				DynamicUrl url = this.Background;
				// Only a file URL yields a path; a null or non-file background reads back as an
				// empty string, not null.
				return (url == null || !url.IsFile()) ? string.Empty : url.Path;
			}

			set {
				// The path is applied only while the background still equals the blank default
				// URL, so once a real background is set this setter has no effect; an empty or
				// null value then leaves Background null.
				if (EqualsHelpers.ObjectEquals(this.Background, DefaultUrl))
					this.Background = string.IsNullOrEmpty(value) ? null : new DynamicUrl(value);
			}
		}

		/// <summary>
		/// Gets/sets the background image.
		/// </summary>
		///<value>File URL, valid to deploy, defaults to URL with nothing set, may be null.</value>
		[ExternalProperty("property_backgroundLocation")]
		public virtual DynamicUrl Background {
			get { return this._background; }
			// The label passed here names the property in change notifications.
			set { this.ProcessChange(ref this._background, value, "Background", Changed); }
		}

		/// <summary>
		/// Gets/sets a value that specifies the destination path the background (including any extension but
		/// excluding a drive or UNC prefix).
		/// </summary>
		public virtual string BusyBackgroundPath {
			get {
				DynamicUrl url = this.BusyBackground;
				// Mirrors BackgroundPath: non-file or null busy backgrounds read as an empty
				// string.
				return (url == null || !url.IsFile()) ? string.Empty : url.Path;
			}

			set {
				// Only applied while BusyBackground still equals the blank default URL, as with
				// BackgroundPath.
				if (EqualsHelpers.ObjectEquals(this.BusyBackground, DefaultUrl))
					this.BusyBackground = string.IsNullOrEmpty(value) ? null : new DynamicUrl(value);
			}
		}

		/// <summary>
		/// Gets/sets the busy background image.
		/// </summary>
		///<value>File URL, valid to deploy, defaults to URL with nothing set, may be null.</value>
		[ExternalProperty("property_busyImageLocation")]
		public virtual DynamicUrl BusyBackground {
			get { return this._busyBackground; }
			set { this.ProcessChange(ref this._busyBackground, value, "Busy background", Changed); }
		}

		/// <summary>
		/// Gets/sets a color value that represents the background color of the layout, skins can support transparency too.
		/// </summary>
		[XmlIgnore]
		public virtual System.Drawing.Color BackColor {
			get { return this._backColor; }
			set { this._backColor = value; }
		}

		/// <summary>
		/// Serialization helper.
		/// </summary>
		[ExternalProperty("property_backgroundColor")]
		public virtual string BackColorHtml
		{
			// The color is stored in XML as text because System.Drawing.Color is marked XmlIgnore
			// on BackColor.
			get { return Forms.ColorToText(this.BackColor); }
			set { this.BackColor = Forms.ColorFromText(value); }
		}

		/// <summary>
		/// Gets/sets a collection that represents the rules for sorting items in an event list classed by
		/// layouts.
		/// </summary>
		[XmlIgnore]
		[ExternalProperty("property_sortRules")]
		public virtual IEnumerable<EventListSortRule> SortRules {
			get { return this._sortRules; }
			set { this.ProcessListChange(this._sortRules, value); }
		}

		/// <summary>
		/// Serialization hint.
		/// </summary>
		[XmlArray("SortRules")]
		public virtual EventListSortRule[] SerializableSortRules
		{
			get { return this.SortRules.ToList().ToArray(); }
			set { this.SortRules = new List<EventListSortRule>(value); }
		}

		/// <summary>
		/// Gets/sets the definition for shuffling items in layout.
		/// </summary>
		[ExternalProperty("property_shuffleProperties")]
		public virtual ShuffleProperties ShuffleProperties {
			get { return _shuffleProperties; }
			set { this.ProcessChange(ref _shuffleProperties, value, "Shuffle properties", Changed); }
		}

		/// <summary>
		/// Gets/sets the definition for cursor of layout.
		/// </summary>
		[ExternalProperty("property_cursorProperties")]
		public virtual CursorProperties CursorProperties {
			get { return _cursorProperties; }
			set { this.ProcessChange(ref _cursorProperties, value, "Cursor properties", Changed); }
		}

		/// <summary>
		/// Gets/sets a value that specifies a list of fields for which duplicate values will be removed from
		/// consideration when showing the list.
		/// </summary>
		[XmlIgnore]
		[ExternalProperty("property_distinctFields")]
		public virtual IEnumerable<string> DistinctFields {
			get { return this._distinctFields; }
			set { this.ProcessListChange(this._distinctFields, value); }
		}

		/// <summary>
		/// Serialization helper.
		/// </summary>
		[XmlIgnore]
		public virtual string DbSerializableDistinctFields
		{
			get { return JsonListSerializer.Serialize(this._distinctFields); }
			// Deserializes into the existing list rather than through DistinctFields, so no list
			// change handling runs on this path.
			set { JsonListSerializer.Deserialize(value, this._distinctFields); }
		}

		/// <summary>
		/// Serialization helper.
		/// </summary>
		[XmlArray("DistinctFields")]
		public virtual string[] SerializableDistinctFields
		{
			get
			{
				// The array is sized from the current count, so an empty list serializes as an
				// empty array, never null.
				string[] array = new string[this._distinctFields.Count];
				this._distinctFields.CopyTo(array, 0);

				return array;
			}
			set { this.DistinctFields = new List<string>(value); }
		}

		/// <summary>
		/// Gets/sets the filter for which items in event lists will be shown.
		/// </summary>
		[ExternalProperty("property_filter")]
		public virtual BooleanValue Filter {
			get { return this._filter; }
			set { this.ProcessChange(ref this._filter, value); }
		}

		/// <summary>
		/// Serialization helper.
		/// </summary>
		public virtual List<EventListFilterRule> FilterRules
		{
			// FilterRules is a view over Filter: reading converts the current filter, writing
			// replaces Filter with a newly migrated value, so both stay in step.
			get { return BooleanValue.FiltersAsRules(this.Filter); }
			set { this.Filter = BooleanValue.MigrateFilterRules(value); }
		}

		/// <summary>
		/// Gets an enumeration of all URL information.
		/// </summary>
		public override ICollection<DynamicUrl> Urls
		{
			get
			{
				// Background URLs are appended to whatever the base collection returns; null
				// backgrounds are skipped.
				ICollection<DynamicUrl> result = base.Urls;

				if (this.Background != null)
					result.Add(this.Background);

				if (this.BusyBackground != null)
					result.Add(this.BusyBackground);

				return result;
			}
		}

		/// <summary>
		/// Gets the default/blank background URL.
		/// </summary>
		private static DynamicUrl DefaultUrl { get { return new DynamicUrl(DeploymentBehavior.CopySource); } }

		#endregion Properties

		#region Methods (2)

		// Public Methods (2) 

		/// <summary>
		/// Sets own values as specified in source.
		/// </summary>
		/// <param name="source">Source to assign data from.</param>
		public override void Assign(object source)
		{
			// Assigning an instance to itself is a no-op; without this the list setters would read
			// from the lists they are replacing.
			if (ReferenceEquals(this, source))
				return;

			base.Assign(source);

			// The source must be an EventListLayout; any other type throws an invalid cast after
			// base.Assign has already run.
			EventListLayout model = (EventListLayout) source;
			this.BackColor = model.BackColor;
			// When Cloning, nested objects are deep copied; otherwise the two layouts share the
			// same instances.
			this.Filter = this.Cloning ? this.Clone(model.Filter) : model.Filter;
			this.FooterData = this.Cloning ? this.CloneEnumerable(model.FooterData) : model.FooterData;
			this.ItemData = this.Cloning ? this.CloneEnumerable(model.ItemData) : model.ItemData;
			this.TitleData = this.Cloning ? this.CloneEnumerable(model.TitleData) : model.TitleData;
			this.TitleHeight = model.TitleHeight;
			this.LeftMargin = model.LeftMargin;
			this.RightMargin = model.RightMargin;
			this.TitleGapHeight = model.TitleGapHeight;
			this.FooterHeight = model.FooterHeight;
			// The rules are snapshotted into a new list before assignment so that the later Filter
			// rebuild cannot alter the sequence being copied.
			IEnumerable<EventListFilterRule> tempColl = new List<EventListFilterRule>(model.FilterRules);
			// This reassigns Filter from the rules, so it overwrites the Filter set a few lines
			// above.
			this.FilterRules = new List<EventListFilterRule>(this.Cloning ? this.CloneEnumerable(tempColl) : tempColl);
			this.GroupByBands = this.Cloning ? this.CloneEnumerable(model.GroupByBands) : model.GroupByBands;
			this.SortRules = this.Cloning ? this.CloneEnumerable(model.SortRules) : model.SortRules;
			this.ShuffleProperties = this.Cloning ? this.Clone(model.ShuffleProperties) : model.ShuffleProperties;
			this.CursorProperties = this.Cloning ? this.Clone(model.CursorProperties) : model.CursorProperties;
			this.DistinctFields = this.Cloning ? this.CloneEnumerable(model.DistinctFields) : model.DistinctFields;
			this.Background = this.Cloning ? this.Clone(model.Background) : model.Background;
			this.BusyBackground = this.Cloning ? this.Clone(model.BusyBackground) : model.BusyBackground;
		}

		/// <summary>
		/// Gets an enumeration of all dependent, persistent objects.
		/// </summary>
		/// <value>Read-only, defaults to minimum implementation, may return empty enumerable but not null.</value>
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				// Starts from the base items and appends only non-null single objects; collections
				// are added whole and may contribute nothing.
				List<ILevel> result = new List<ILevel>(base.DependentPersistentItems);

				if (this.Filter != null)
					result.Add(this.Filter);
				if (this.Background != null)
					result.Add(this.Background);
				if (this.BusyBackground != null)
					result.Add(this.BusyBackground);
				result.AddRange(this.FooterData);
				result.AddRange(this.GroupByBands);
				result.AddRange(this.ItemData);
				result.AddRange(this.TitleData);
				result.AddRange(this.SortRules);
				if (this.ShuffleProperties != null)
					result.Add(this.ShuffleProperties);
				if (this.CursorProperties != null)
					result.Add(this.CursorProperties);

				return result;
			}
		}

		#endregion Methods

		#region Fields (15)

		private IList<FieldData> _itemData = new List<FieldData>();
		private IList<FreeFormItemData> _titleData = new List<FreeFormItemData>();
		/// <summary>
		/// Both backgrounds start as the blank default URL rather than null, which lets the path
		/// setters apply a first value.
		/// </summary>
		private DynamicUrl _background = DefaultUrl;
		private DynamicUrl _busyBackground = DefaultUrl;
		private IList<FreeFormItemData> _footerData = new List<FreeFormItemData>();
		/// <summary>
		/// The title banner defaults to 50 pixels; the other margins and heights default to zero.
		/// </summary>
		private int _titleHeight = 50;
		private int _titleGapHeight;
		private int _leftMargin;
		private int _rightMargin;
		private int _footerHeight;
		private IList<EventListBand> _groupByBands = new List<EventListBand>();
		private System.Drawing.Color _backColor = System.Drawing.Color.Transparent;
		protected IList<EventListSortRule> _sortRules = new List<EventListSortRule>();
		protected ShuffleProperties _shuffleProperties;
		protected CursorProperties _cursorProperties;
		protected IList<string> _distinctFields = new List<string>();
		private BooleanValue _filter;

		#endregion Fields
	}
}
