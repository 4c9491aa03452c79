/*
 * Describes a free-form event list layout and the items placed on it: band dimensions, how bands
 * tile across the region, the dynamic items drawn for each event, a highlighted subset and click
 * behaviors. Collection properties are hidden from XmlSerializer and exposed through array
 * proxies, while enum properties are written as strings through Serializable wrappers that parse
 * back with a fallback value. A legacy MultiColumn flag is migrated into
 * BandTransverseLayoutBehavior, and HasMigratedMultiColumn records whether that has happened. The
 * concrete types copy state through Assign and list their child objects in
 * DependentPersistentItems so that those objects are persisted with them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Layout whose dynamic items are the FreeFormItemData entries of the inherited ItemData list;
    /// by default a band is 100 high and 400 wide, with no gap between bands.
    /// </summary>
    public class FreeFormEventListLayout: EventListLayout
    {
        /// <summary>
        /// Banner height, used to convert relative cm to absolute.
        /// Relative/absolute conversion is regulated by <see cref="BannerLayoutSetup"/>.
        /// </summary>
		[ExternalProperty(ExternalProperties.BandHeight)]
        public virtual int BandHeight
        {
            get { return _bandHeight; }
            set { _bandHeight = value; }
        }
        private int _bandHeight = 100;

        /// <summary>
        /// Draw width of events - can be less than the event region width.
        /// </summary>
        [ExternalProperty(ExternalProperties.BandWidth)]
        public virtual int BandWidth
        {
            get { return _bandWidth; }
            set { _bandWidth = value; }
        }
        private int _bandWidth = 400;

        /// <summary>
		/// Band gap height, used to convert relative cm to absolute.
		/// Relative/absolute conversion is regulated by <see cref="BannerLayoutSetup"/>.
		/// </summary>
		[ExternalProperty(ExternalProperties.BandGap)]
        public virtual int BandGapHeight
        {
            get { return _bandGapHeight; }
            set { _bandGapHeight = value; }
        }
        private int _bandGapHeight = 0;

		/// <summary>
		/// Super-legacy support: defunct.
		/// Use BandTransverseLayoutContext instead.
		/// </summary>
		public virtual bool MultiColumn
		{
			// True only for DesignedSizeTile; every other behavior reads as single column.
			get
			{
				return BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTile;
			}
			// Honoured only while HasMigratedMultiColumn is false. Because it goes through the
			// BandTransverseLayoutBehavior setter, it sets that flag itself: a fresh layout given
			// MultiColumn = true switches to DesignedSizeTile, and a later MultiColumn = false is
			// then ignored.
			set
			{
				if (!HasMigratedMultiColumn)
				{
					BandTransverseLayoutBehavior = value
						? LiveDataBandTransverseLayoutBehavior.DesignedSizeTile
						: LiveDataBandTransverseLayoutBehavior.DesignedSize;
				}
			}
		}

		/// <summary>
		/// Legacy support: if this has been migrated from MultiColumn.
		/// </summary>
		public virtual bool HasMigratedMultiColumn
		{
			get
			{
				return _hasMigratedMultiColumn;
			}
			set
			{
				_hasMigratedMultiColumn = value;
			}
		}
		private bool _hasMigratedMultiColumn = false;

		/// <summary>
		/// <see cref="LiveDataBandTransverseLayoutBehavior"/>.
		/// </summary>
		[XmlIgnore]
		[ExternalProperty("property_transverseLayoutBehavior")]
		public virtual LiveDataBandTransverseLayoutBehavior BandTransverseLayoutBehavior
		{
			get
			{
				return _bandTransverseLayoutBehavior;
			}
			// An explicit assignment always takes effect and marks the layout as migrated, which
			// shuts out the legacy MultiColumn setter from then on.
			set
			{
				_bandTransverseLayoutBehavior = value;
				HasMigratedMultiColumn = true;
			}
		}
		LiveDataBandTransverseLayoutBehavior _bandTransverseLayoutBehavior = LiveDataBandTransverseLayoutBehavior.DesignedSize;

		/// <summary>
		/// Legacy support - persistence/serialization of <see cref="LiveDataBandTransverseLayoutBehavior"/>
		/// </summary>
		[XmlElement("BandTransverseLayoutBehavior")]
		public virtual string SerializableBandTransverseLayoutBehavior
		{
			get
			{
				return BandTransverseLayoutBehavior.ToString();
			}
			// Parses the enum name through EnumUtils.Convert with DesignedSize as the fallback
			// argument; the result goes through the behavior setter, so reading this element also
			// marks the layout as migrated.
			set
			{
				BandTransverseLayoutBehavior = EnumUtils.Convert<LiveDataBandTransverseLayoutBehavior>( this, value, LiveDataBandTransverseLayoutBehavior.DesignedSize );
			}
		}


		#region Dynamic items

		/// <summary>
		/// Set of dynamic items: items with in-built logic affecting their output at runtime.
		/// </summary>
        [XmlIgnore]
        public virtual IList<FreeFormItemData> FieldData
        {
            // Builds a new list on every call by filtering ItemData down to FreeFormItemData, so
            // adding to the returned list does not change the layout.
            get
            {
                IList<FreeFormItemData> result = new List<FreeFormItemData>();
                foreach (FieldData itemData in ItemData)
                {
                    FreeFormItemData freeFormItemData = itemData as FreeFormItemData;
                    if (freeFormItemData != null)
                    {
                        result.Add(freeFormItemData);
                    }
                }
                return result;
            }
            // Replaces ItemData wholesale, which drops any entries that are not FreeFormItemData;
            // a null value leaves ItemData empty.
            set
            {
                IList<FieldData> itemData = new List<FieldData>();
                if (value != null)
                {
                    foreach (FreeFormItemData itemDatum in value)
                    {
                        itemData.Add(itemDatum);
                    }
                }
                ItemData = itemData;
            }
        }

        /// <summary>
        /// XML proxy written under the element name ItemData and carrying only the free-form
        /// entries; the getter copies FieldData into a fresh array, and the setter routes back
        /// through FieldData.
        /// </summary>
        [XmlArray("ItemData")]
        public virtual FreeFormItemData[] ItemDataArray
        {
            get
            {
                return new List<FreeFormItemData>(FieldData).ToArray();
            }
            set
            {
                FieldData = new List<FreeFormItemData>(value);
            }
        }
        #endregion Dynamic items                  

        #region Highlighted item data

        /// <summary>
        /// Highlighted items - subset of ItemData
        /// </summary>
        [XmlIgnore]
        [ExternalProperty(ExternalProperties.HighlightedItemData)]
        public virtual IEnumerable<FreeFormItemData> HighlightedItemData
        {
            // Returns the internal list itself, typed as IEnumerable.
            get
            {
                return _highlightedItemData;
            }
            // The backing field is readonly, so the new items are handed to ProcessListChange
            // together with the existing list instead of replacing the reference.
            set
            {
                ProcessListChange(_highlightedItemData, value);
            }
        }

		/// <summary>
		/// Flag indicating if MultiHighlight is enabled for ICWebApp. If set to true, 
		/// cached event list can more easily be used for HotSpot highlights.
		/// </summary>
		[ExternalProperty(ExternalProperties.MultiHighlightEnabled)]
		public virtual bool MultiHighlightEnabled { get; set; }

        /// <summary>
        /// XML proxy that copies the highlighted items to and from an array.
        /// </summary>
        [XmlArray("HighlightedItemData")]
        public virtual FreeFormItemData[] SerializableHighlightedItemData
        {
            get
            {
                return new List<FreeFormItemData>(HighlightedItemData).ToArray();
            }
            set
            {
                HighlightedItemData = new List<FreeFormItemData>(value);
            }
        }

        /// <summary>
        /// Readonly backing list that the setter updates in place; when Assign is not cloning, it
        /// passes the source's own list to the setter.
        /// </summary>
        private readonly IList<FreeFormItemData> _highlightedItemData = new List<FreeFormItemData>();
        #endregion Highlighted item data

        #region Interactivity

        /// <summary>
        /// Interactive banner click behaviors.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty(ExternalProperties.Interactivity)]
        public virtual IEnumerable<InteractiveClickBehavior> ClickBehaviors
        {
            get
            {
                return _clickBehaviors;
            }
            set
            {
                ProcessListChange(_clickBehaviors, value);
            }
        }
        /// <summary>
        /// XML proxy for the click behaviors, copied to and from an array in the same way as the
        /// highlighted items.
        /// </summary>
        [XmlArray("ClickBehaviors")]
        public virtual InteractiveClickBehavior[] SerializableClickBehaviors
        {
            get
            {
                return new List<InteractiveClickBehavior>(ClickBehaviors).ToArray();
            }
            set
            {
                ClickBehaviors = new List<InteractiveClickBehavior>(value);
            }
        }
        private readonly IList<InteractiveClickBehavior> _clickBehaviors = new List<InteractiveClickBehavior>();

        #endregion Interactivity

        /// <summary>
        /// Joins the ToString of each dynamic item, so two field items named Title and Date give
        /// Free-form layout: Title, Date; with no dynamic items the text is Free-form layout: no
        /// dynamic items.
        /// </summary>
        public override string ToString()
        {
            IList<FreeFormItemData> dynamicItems = FieldData;
            return "Free-form layout: " + ((dynamicItems.Any() ? String.Join(", ", dynamicItems) : "no dynamic items"));
        }

        /// <summary>
        /// Copies the inherited state, then the highlights, flag, band sizes, layout behavior and
        /// click behaviors; a source of another type makes the cast throw after the base copy.
        /// </summary>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                FreeFormEventListLayout srcFreeFormEventListLayout = (FreeFormEventListLayout)source;
                HighlightedItemData = Cloning ? this.CloneEnumerable(srcFreeFormEventListLayout.HighlightedItemData) : srcFreeFormEventListLayout.HighlightedItemData;
				MultiHighlightEnabled = srcFreeFormEventListLayout.MultiHighlightEnabled;
                BandHeight = srcFreeFormEventListLayout.BandHeight;
                BandWidth = srcFreeFormEventListLayout.BandWidth;
                BandGapHeight = srcFreeFormEventListLayout.BandGapHeight;

				// A migrated source passes its behavior through the setter, which also marks this
				// layout as migrated.
				if ( srcFreeFormEventListLayout.HasMigratedMultiColumn )
				{
					BandTransverseLayoutBehavior = srcFreeFormEventListLayout.BandTransverseLayoutBehavior;
				}
				else
				{
					// legacy: "MultiColumn xml exists in external editor - migrate to BandTransverseLayoutBehavior
					MultiColumn = srcFreeFormEventListLayout.MultiColumn;
					// Clears the flag after the legacy copy so that the target mirrors the
					// unmigrated source. If this layout was already marked as migrated before the
					// copy, the MultiColumn assignment above changes nothing, yet the flag is
					// cleared either way.
					HasMigratedMultiColumn = false;
				}

                ClickBehaviors = Cloning ? this.CloneEnumerable(srcFreeFormEventListLayout.ClickBehaviors) : srcFreeFormEventListLayout.ClickBehaviors;
            }
        }

        // persistence only
        #region Persistence support

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Adds the highlighted items and click behaviors to a copy of the inherited list;
                // the dynamic items themselves are not added here.
                List<ILevel> dependentItems = new List<ILevel>(base.DependentPersistentItems);
                dependentItems.AddRange(HighlightedItemData);
                dependentItems.AddRange(ClickBehaviors);
                return dependentItems;
            }
        }

        #endregion
    }

    /// <summary>
    /// Abstract base for items positioned on a free-form layout, 75 wide and 25 high by default;
    /// XmlInclude lists the concrete item kinds that XML deserialization can recreate.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(FreeFormFieldData))]
    [XmlInclude(typeof(FreeFormBuiltinData))]
    [XmlInclude(typeof(FreeFormTextData))]
    [XmlInclude(typeof(WeatherFieldData))]
	[XmlInclude(typeof(ClockFieldData))]
    public abstract class FreeFormItemData: FieldData
    {
        #region Occupied area properties

        protected int _width = 75;

		[ExternalProperty(ExternalProperties.Width)]
        public virtual int Width
        {
            get { return _width; }
            set { _width = value; }
        }

		protected int _height = 25;

        [ExternalProperty(ExternalProperties.Height)]
        public virtual int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// A set of possible string constraints on this item.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty(ExternalProperties.LayoutConstraints)]
        public virtual IEnumerable<string> Constraints
        {
            get
            {
                return _constraints;
            }
            // Passes the property name Constraints to ProcessListChange along with the existing
            // readonly list.
            set
            {
                ProcessListChange(_constraints, value, "Constraints");
            }
        }
        [XmlIgnore]
        public virtual string DbSerializableConstraints
        {
            // Database form of the constraints as JSON text; the setter fills the existing list
            // through JsonListSerializer.Deserialize rather than replacing it. It is hidden from
            // XML, which uses the array proxy below instead.
            get
            {
                return JsonListSerializer.Serialize(_constraints);
            }
            set
            {
                JsonListSerializer.Deserialize(value, _constraints);
            }
        }

        [XmlArray("Constraints")]
        public virtual string[] SerializableConstraints
        {
            get
            {
                // XML array proxy; the getter copies the constraints, so changing the returned
                // array does not alter the item.
                return new List<string>(Constraints).ToArray();
            }
            set
            {
                Constraints = new List<string>(value);
            }
        }
        private readonly IList<string> _constraints = new List<string>();

        /// <summary>
        /// Location (top, left)
        /// </summary>
        [XmlIgnore]
        public virtual Point Location
        {
            // X and Y come from the inherited FieldData and are cast to int; if they hold
            // fractional values, the cast drops the fraction toward zero, so 12.7 becomes 12.
            get
            {
                return new Point((int)X, (int)Y);
            }
            set
            {
                X = value.X;
                Y = value.Y;
            }
        }

        /// <summary>
        /// Size (width, height)
        /// </summary>
        [XmlIgnore]
        public virtual Size Size
        {
            get
            {
                return new Size(Width, Height);
            }
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }

        /// <summary>
        /// (Location, Size)
        /// </summary>
        [XmlIgnore]
        public virtual Rectangle Bounds
        {
            get
            {
                return new Rectangle((int)X, (int)Y, Width, Height);
            }
            // Sets position and size in one step, the same as assigning Location and then Size.
            set
            {
                X = value.X;
                Y = value.Y;
                Width = value.Width;
                Height = value.Height;
            }
        }

        #endregion

        /// <summary>
        /// Equal only when the inherited fields, the width, the height and the constraint lists all
        /// match; the type test rejects other objects before base.Equals runs.
        /// </summary>
        public override bool Equals(object obj)
        {
            FreeFormItemData that = obj as FreeFormItemData;
            if (that == null || !base.Equals(obj)) return false;
            if (!this.Width.Equals(that.Width)) return false;
            if (!this.Height.Equals(that.Height)) return false;
            // ok, do lists
            return EqualsHelpers.ListEquals(this.Constraints, that.Constraints);
        }

        public override int GetHashCode()
        {
            // Folds the constraint list into one hash first, then combines it with the inherited
            // hash and the dimensions, matching the fields that Equals compares.
            int constraintsHash = HashHelper.GetHashCode(this.Constraints);
            return HashHelper.GetHashCode(base.GetHashCode(), this.Width, this.Height, constraintsHash);
        }

        public override void Assign(object source)
        {
            // Unlike the other Assign overrides, this one has no self-assignment check, and
            // base.Assign always runs first; a null or non-item source then returns without
            // touching the bounds or constraints.
            base.Assign(source);

            if (source == null) return;

            FreeFormItemData that = source as FreeFormItemData;
            if (that == null) return;

            // Bounds writes X, Y, Width and Height together.
            this.Bounds = that.Bounds;
            this.Constraints = Cloning ? this.CloneEnumerable(that.Constraints) : that.Constraints;           
        }

        /// <summary>
        /// Formats a point as (x,y), so Point(10, 20) gives (10,20); the default ToString shows an
        /// item's top-left corner this way.
        /// </summary>
        protected static string OrderedPair( Point p )
        {
            return String.Format( "({0},{1})", p.X, p.Y);
        }


        public override string ToString()
        {
            return OrderedPair( this.Location );
        }

        #region Persistence support

        /// <summary>
        /// Adds the inherited ClickBehaviors and Converters collections to a copy of the base list.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                List<ILevel> dependentItems = new List<ILevel>( base.DependentPersistentItems );
                dependentItems.AddRange( ClickBehaviors );
                dependentItems.AddRange( Converters );
                return dependentItems;
            }
        }

        #endregion        
    }

    /// <summary>
    /// Abstract base for per-item pagination settings; XmlInclude registers the three pagination
    /// kinds, and NameSpecified returns false so that the Name element is left out.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(FreeFormItemPaginationOverflow))]
    [XmlInclude(typeof(FreeFormItemPaginationManual))]
    [XmlInclude(typeof(FreeFormItemPaginationAutomatic))]
    public abstract class FreeFormItemPagination : BaseLevel
    {
        [XmlIgnore]
        public override bool NameSpecified
        {
            get
            {
                return false;
            }
        }
    }

    #region Legacy - serialized

    /// <summary>
    /// Free-form item bound to a named field, with a flag for reading it from the master record.
    /// </summary>
    public class FreeFormFieldData : FreeFormItemData
    {
        #region Xml properties

        private string _fieldName;

        [ExternalProperty(ExternalProperties.FieldName)]
        public virtual string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }

        private bool _useMasterRecord;

        [ExternalProperty(ExternalProperties.UseMasterRecord)]
        public virtual bool UseMasterRecord
        {
            get { return _useMasterRecord; }
            set { _useMasterRecord = value; }
        }
        #endregion Xml properties

        public override bool Equals(object obj)
        {

            FreeFormFieldData that = obj as FreeFormFieldData;
            // Adds the field name and the master-record flag to the inherited item comparison.
            if (that == null || !base.Equals(obj)) return false;
            if (!EqualsHelpers.ObjectEquals(this.FieldName, that.FieldName)) return false;
            if (!this.UseMasterRecord.Equals(that.UseMasterRecord)) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // XOR combination; equal objects produce equal hashes, because each part comes from a
            // field that Equals compares.
            return base.GetHashCode() ^ this.UseMasterRecord.GetHashCode() ^ EqualsHelpers.ObjectGetHashCode(this.FieldName);
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                // The inherited copy runs before the cast, so a source of another item type has
                // its inherited state copied and then throws InvalidCastException.
                base.Assign(source);

                FreeFormFieldData that = (FreeFormFieldData)source;
                this.FieldName = that.FieldName;
                this.UseMasterRecord = that.UseMasterRecord;
            }
        }
        public override string ToString()
        {
            // Shows the field name, which is null when none has been set.
            return FieldName;
        }
    }

    [Serializable]
    public class FreeFormBuiltinData : FreeFormItemData
    {
        public const string DisplayFieldName = "Built-in";

        protected FieldDataBuiltin _builtin;

        [ExternalProperty(ExternalProperties.BuiltInData)]
        public virtual FieldDataBuiltin Builtin
        {
            get
            {
                return _builtin;
            }
            set
            {
                // Passes the property name and Changed to ProcessChange along with the field
                // reference.
                ProcessChange(ref _builtin, value, "Builtin", Changed);
            }
        }

        public override string ToString()
        {
            // Falls back to an empty string when no built-in is set.
            if (Builtin != null)
            {
                return Builtin.Description;
            }
            return String.Empty;
        }

        public override bool Equals(object obj)
        {

            FreeFormBuiltinData that = obj as FreeFormBuiltinData;
            if (that == null) return false;
            return base.Equals(obj) && EqualsHelpers.ObjectEquals(this.Builtin, that.Builtin);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ EqualsHelpers.ObjectGetHashCode(this.Builtin);
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                // Uses a soft cast, so a source of another item type leaves this item's Builtin
                // unchanged after the inherited copy instead of throwing.
                FreeFormBuiltinData that = source as FreeFormBuiltinData;
                if (that != null)
                {
                    this.Builtin = Cloning ? this.Clone<FieldDataBuiltin>(that.Builtin) : that.Builtin;
                }
            }
        }

        #region Persistence support

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                List<ILevel> dependentItems = new List<ILevel>(base.DependentPersistentItems);
                // A built-in is added as a dependent item only when one is set.
                if (this.Builtin != null)
                {
                    dependentItems.Add(this.Builtin);
                }
                return dependentItems;
            }
        }

        #endregion

    }
    #endregion Legacy - serialized

    #region Pagination overloads

    /// <summary>
    /// Automatic LED strip pagination properties - per strip
    /// </summary>
    public class FreeFormItemPaginationAutomatic : FreeFormItemPagination
    {
        #region Xml properties

        /// <summary>
        /// Pagination duration (ms)
        /// </summary>
        private int _pageDuration = 10000;
        /// <summary>
        /// Milliseconds each page stays up, 10,000 by default; zero is accepted, and a negative
        /// value throws before the field changes.
        /// </summary>
        [ExternalProperty(ExternalProperties.PaginationPageDuration)]
        public virtual int PageDuration
        {
            get
            {
                return _pageDuration;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("Duration value must be non-negative, not " + value.ToString() + ".");
                }
                _pageDuration = value;
            }
        }

        private PaginationAnimation _animation;

        /// <summary>
        /// Pagination animation
        /// </summary>
        [ExternalProperty(ExternalProperties.PaginationAnimation)]
        [XmlIgnore]
        public virtual PaginationAnimation Animation
        {
            get
            {
                return _animation;
            }
            set
            {
                _animation = value;
            }
        }

        /// <summary>
        /// Legacy support - converted backwards-compatible animation property
        /// </summary>
        [XmlElement("Animation")]
        public virtual string SerializableAnimation
        {
            get
            {
                // Stores the enum name in XML under the element Animation and parses it back
                // through EnumUtils.Convert, with None as the fallback argument.
                return Animation.ToString();
            }
            set
            {
                Animation = EnumUtils.Convert<PaginationAnimation>(this, value, PaginationAnimation.None);
            }
        }

        /// <summary>
        /// Pagination animation duration (ms)
        /// </summary>
        private int _animationDuration = 2000;
        /// <summary>
        /// Animation length in milliseconds, 2,000 by default, with the same non-negative check as
        /// PageDuration.
        /// </summary>
        [ExternalProperty(ExternalProperties.PaginationAnimationDuration)]
        public virtual int AnimationDuration
        {
            get
            {
                return _animationDuration;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("Duration value must be non-negative, not " + value.ToString() + ".");
                }
                _animationDuration = value;
            }
        }

        #endregion
        #region Object overrides

        public override bool Equals(object obj)
        {
            FreeFormItemPaginationAutomatic result = obj as FreeFormItemPaginationAutomatic;
            if (result == null)
            {
                return false;
            }
            if (this == obj)
            {
                return true;
            }

            // After the type test and the same-instance shortcut, the animation kind and both
            // durations must match.
            if (!Animation.Equals(result.Animation))
            {
                return false;
            }
            if (!AnimationDuration.Equals(result.AnimationDuration))
            {
                return false;
            }
            if (!PageDuration.Equals(result.PageDuration))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // An Int32 hash code is the value itself, so equal durations cancel under XOR: with
            // both durations at 2000, the result is just the animation's hash. Swapping the page
            // and animation durations gives the same hash, although Equals still separates the
            // two.
            return Animation.GetHashCode() ^ AnimationDuration.GetHashCode() ^ PageDuration.GetHashCode();
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                // Copies through the setters, so the non-negative checks run again; a source of
                // another type makes the cast throw after the inherited copy.
                base.Assign(source);
                FreeFormItemPaginationAutomatic srcItem = (FreeFormItemPaginationAutomatic)source;
                Animation = srcItem.Animation;
                AnimationDuration = srcItem.AnimationDuration;
                PageDuration = srcItem.PageDuration;
            }
        }

        #endregion
    }
    #endregion
}
