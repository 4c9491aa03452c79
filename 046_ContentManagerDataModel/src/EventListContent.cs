/*
 * Models an event-list content item that is URL based and deployed with
 * DeploymentBehavior.DownloadSource. It bundles a layout, a data format, a highlight animation,
 * joined data sets and paging settings. Most setters route through ProcessChange or its
 * association and list variants. XML serialization uses companion tick, array and string members
 * for the properties marked XmlIgnore. Linked alternate, fallback and detail contents are kept by
 * role name through FindContent and SetContent rather than in fields. The filter, sort, grouping
 * and shuffle settings that IDataParser exposes are read from the current Layout, and Assign
 * copies or clones these parts from another instance.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Web;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.CompilerServices;
using System.IO;
using System.Text.Json;

using ZalvaTro.Base;
using ZalvaTro.Contracts;
using static Logging;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	[Serializable]
	[XmlInclude(typeof(ControlPanelContent))]
	[XmlInclude(typeof(DetailEventListContent))]
	[XmlInclude(typeof(ContentFeedContent))]
	public class EventListContent : InteractiveContent, IUpdatable, IDataParser, IJoinable, IStaleContentProvider, IAlternateContentProvider, IDataRetrieverProperties
	{
		/// <summary>
		/// The base constructor receives DeploymentBehavior.DownloadSource, and IsUrlBased below
		/// always answers true for this type.
		/// </summary>
		public EventListContent()
			: base(DeploymentBehavior.DownloadSource)
		{
		}

		public override bool IsUrlBased()
		{
			return true;
		}
		
		/// <summary>
		/// Height, Width and BackColorHtml only re-declare the base members to add XmlIgnore, so
		/// these values are left out of this type's XML while their behavior stays the base
		/// class's.
		/// </summary>
		[XmlIgnore]
		public override int Height
		{
			get
			{
				return base.Height;
			}
			set
			{
				base.Height = value;
			}
		}
		
		[XmlIgnore]
		public override int Width
		{
			get
			{
				return base.Width;
			}
			set
			{
				base.Width = value;
			}
		}
		
		[XmlIgnore]
		public override string BackColorHtml
		{
			get
			{
				return base.BackColorHtml;
			}
			set
			{
				base.BackColorHtml = value;
			}
		}

		/// <summary>
		/// Not written to XML, and starts as true for each new instance.
		/// </summary>
		[XmlIgnore]
		public virtual bool FilterEnabled { get; set; } = true;

		#region Paging

		/// <summary>
		/// The values act as bits for the PagingStyle setter: 2 means horizontal, 4 means vertical
		/// and bit 1 means continuous, so 3 and 5 are the continuous forms and None is 0.
		/// </summary>
		public enum PagingType
		{
			None,
			Horizontal = 2,
			HorizontalContinuous = 3,
			Vertical = 4,
			VerticalContinuous = 5
		}

		private bool _usePageDuration = false;

		[ExternalProperty("property_usePageDuration", ExternalPropertyAttribute.TabType.General, false, 120, "duration")]
		public virtual bool UsePageDuration
		{
			get
			{
				return _usePageDuration;
			}
			set
			{
				ProcessChange(ref _usePageDuration, value, "Use page duration");
			}
		}


		private bool _paginateOnHorizontalSwipe = false;

		public virtual bool PaginateOnHorizontalSwipe
		{
			get
			{
				return _paginateOnHorizontalSwipe;
			}
			set
			{
				ProcessChange(ref _paginateOnHorizontalSwipe, value, "Paginate on horizontal swipe");
			}
		}


		private bool _paginateOnVerticalSwipe = false;

		public virtual bool PaginateOnVerticalSwipe
		{
			get
			{
				return _paginateOnVerticalSwipe;
			}
			set
			{
				ProcessChange(ref _paginateOnVerticalSwipe, value, "Paginate on vertical swipe");
			}
		}


		private bool _isPaginationContinuous = false;

		public virtual bool IsPaginationContinuous
		{
			get
			{
				return _isPaginationContinuous;
			}
			set
			{
				ProcessChange(ref _isPaginationContinuous, value, "Continuous paging");
			}
		}
		
		[ExternalProperty("property_pagingStyle")]
		[XmlIgnore]
		public virtual PagingType PagingStyle
		{
			get
			{
				// Horizontal swiping is checked first, so if both swipe flags are set the style
				// reads as horizontal. Example: horizontal on and continuous on gives 2 + 1 = 3,
				// HorizontalContinuous.
				int type = (int)PagingType.None;

				if (PaginateOnHorizontalSwipe)
				{
					type = (int)PagingType.Horizontal + ((IsPaginationContinuous) ? 1 : 0);
				}
				else if (PaginateOnVerticalSwipe)
				{
					type = (int)PagingType.Vertical + ((IsPaginationContinuous) ? 1 : 0);
				}

				return (PagingType)type;
			}
			set
			{
				// Splits the value back into the three stored flags by bit. Example:
				// VerticalContinuous is 5, so 5 & 2 = 0 turns horizontal off, 5 & 4 = 4 turns
				// vertical on and 5 & 1 = 1 turns continuous on; None clears all three.
				PaginateOnHorizontalSwipe = ((value & PagingType.Horizontal) > 0);
				PaginateOnVerticalSwipe = ((value & PagingType.Vertical) > 0);
				IsPaginationContinuous = ((value & (PagingType)1) == (PagingType)1);
			}
		}

		#endregion

		#region Caching

		[XmlIgnore]
		[ExternalProperty("property_updateInterval", ExternalPropertyAttribute.TabType.Caching, 120, "_cachingBehavior")]
		public override TimeSpan UpdateInterval
		{
			get
			{
				return base.UpdateInterval;
			}
			set
			{
				base.UpdateInterval = value;
			}
		}

		[XmlIgnore]
		public override TimeSpan IdleTimerDuration
		{
			get
			{
				return base.IdleTimerDuration;
			}
			set
			{
				base.IdleTimerDuration = value;
			}
		}

		[XmlIgnore]
		public override long IdleTimerDurationTicks
		{
			get
			{
				return base.IdleTimerDurationTicks;
			}
			set
			{
				base.IdleTimerDurationTicks = value;
			}
		}

		#region Page duration

		private TimeSpan _pageDuration = TimeSpan.Zero;

		[XmlIgnore]
		[ExternalProperty("property_pageDuration", ExternalPropertyAttribute.TabType.General, false, 130, "duration")]
		public virtual TimeSpan PageDuration
		{
			get
			{
				return _pageDuration;
			}
			set
			{
				// Duration() keeps the absolute value, so a span of -30 seconds is stored as 30
				// seconds.
				ProcessChange(ref _pageDuration, value.Duration(), "Page duration");
			}
		}

		/// <summary>
		/// PageDuration is XmlIgnore, so this tick count is the form written to XML. Its setter
		/// writes the field directly, without ProcessChange and without the Duration()
		/// absolute-value step.
		/// </summary>
		[Browsable(false)]
		public virtual long PageDurationTicks
		{
			get
			{
				return PageDuration.Ticks;
			}
			set
			{
				_pageDuration = TimeSpan.FromTicks(value);
			}
		}

		private string _pageDurationVariableName = string.Empty;

		[ExternalProperty("property_pageDurationVariable", ExternalPropertyAttribute.TabType.General, false, 140, "duration")]
		public virtual string PageDurationVariableName
		{
			get
			{
				return _pageDurationVariableName;
			}
			set
			{
				ProcessChange(ref _pageDurationVariableName, value, "Page duration variable name");
			}
		}
		#endregion

		/// <summary>
		/// Supplies 15 minutes as this content type's default update interval.
		/// </summary>
		protected override TimeSpan GetDefaultUpdateInterval()
		{
			return TimeSpan.FromMinutes(15);
		}
		#endregion

		#region Layouts

		/// <summary>
		/// Starts as a free-form layout, and the setter goes through ProcessAssociationChange
		/// rather than ProcessChange.
		/// </summary>
		protected EventListLayout _layout = new FreeFormEventListLayout();
		[ExternalProperty("property_layout")]
		public virtual EventListLayout Layout
		{
			get
			{
				return _layout;
			}
			set
			{
				ProcessAssociationChange(ref _layout, value, "Layout");
			}
		}
		#endregion

		#region Data Format

		/// <summary>
		/// New instances start with XmlDataFormat, and the setter reports changes at
		/// BaseLevel.Changed.
		/// </summary>
		protected DataFormat _dataFormat = new XmlDataFormat();
		[ExternalProperty("property_dataFormat")]
		public virtual DataFormat DataFormat
		{
			get
			{
				return _dataFormat;
			}
			set
			{
				ProcessChange(ref _dataFormat, value, "DataFormat", BaseLevel.Changed);
			}
		}

		/// <summary>
		/// Picks a format from the URL path's extension, compared ignoring case: .nss, .csv, .dta,
		/// .json and .xls or .xlsx each map to a format, and a file named jsi.txt maps to
		/// OperaDataFormat. Example: a path ending in Events.CSV yields CsvDataFormat. A null url
		/// or an unmatched name returns null, and any exception is logged and also returns null, so
		/// callers must handle null.
		/// </summary>
		public static DataFormat DetectDataFormat(DynamicUrl url)
		{
			DataFormat dataFormat = null;
			try
			{
				if (url != null)
				{
					string extension = Path.GetExtension(url.Path);

					if (string.Equals(extension, ".nss", StringComparison.CurrentCultureIgnoreCase))
					{
						dataFormat = new DelphiDataFormat();
					}
					else if (string.Equals(extension, ".csv", StringComparison.CurrentCultureIgnoreCase))
					{
						dataFormat = new CsvDataFormat();
					}
					else if (string.Equals(extension, ".dta", StringComparison.CurrentCultureIgnoreCase))
					{
						dataFormat = new DaylightDataFormat();
					}
					else if(string.Equals(extension, ".json", StringComparison.CurrentCultureIgnoreCase))
					{
						dataFormat = new JsonDataFormat();
					}
					else if (string.Equals(extension, ".xls", StringComparison.CurrentCultureIgnoreCase) || string.Equals(extension, ".xlsx", StringComparison.CurrentCultureIgnoreCase))
					{
						dataFormat = new ExcelDataFormat();
					}
					else if (string.Equals(Path.GetFileName(url.Path), "jsi.txt", StringComparison.CurrentCultureIgnoreCase))
					{
						dataFormat = new OperaDataFormat();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Unexpected exception while detecting data format.", ex);
			}
			return dataFormat;
		}

		#endregion

		#region Alternate/Detail Content

		[ExternalProperty("property_alternateContent", ExternalPropertyAttribute.TabType.Caching, 100, "alternate")]
		public virtual string AlternateContentUniqueId
		{
			get
			{
				// FindContent gives Guid.Empty when no alternate is linked, and the getter turns
				// that into null.
				Guid result = FindContent("Alternate");
				if (Guid.Empty == result)
				{
					return null;
				}
				return result.ToString();
			}
			set
			{
				// The Guid.Empty string is treated like null, and SetContent runs only when the
				// normalized text differs from the current id. Null or empty text stores
				// Guid.Empty to unlink; other text is parsed by new Guid, which throws
				// FormatException when it is not a valid GUID.
				var alternateUniqueId = value == Guid.Empty.ToString() ? null : value;
				if (alternateUniqueId != AlternateContentUniqueId)
				{
					SetContent("Alternate", string.IsNullOrEmpty(alternateUniqueId) ? Guid.Empty : new Guid(alternateUniqueId), "Alternate content");
				}
			}
		}

		private bool _forwardPlayBehaviors = true;

		[ExternalProperty("property_forwardPlayBehaviors", ExternalPropertyAttribute.TabType.Caching, 110, "alternate")]
		public virtual bool ForwardPlayBehaviors
		{
			get
			{
				return _forwardPlayBehaviors;
			}
			set
			{
				ProcessChange(ref _forwardPlayBehaviors, value, "Forward play behaviors");
			}
		}


		private TimeSpan _staleDuration = TimeSpan.Zero;

		[XmlIgnore]
		[ExternalProperty("property_staleDuration", ExternalPropertyAttribute.TabType.Caching, false, 100, "fallback", false, false, true)]
		public virtual TimeSpan StaleDuration
		{
			get
			{
				return _staleDuration;
			}
			set
			{
				// Stored as an absolute value like PageDuration; StaleDurationTicks is its XML
				// form and writes the field without ProcessChange.
				ProcessChange(ref _staleDuration, value.Duration(), "Stale duration");
			}
		}

		[Browsable(false)]
		public virtual long StaleDurationTicks
		{
			get
			{
				return StaleDuration.Ticks;
			}
			set
			{
				_staleDuration = TimeSpan.FromTicks(value);
			}
		}

		[ExternalProperty("property_fallbackContent", ExternalPropertyAttribute.TabType.Caching, 130, "fallback")]
		public virtual string FallbackContentUniqueId
		{
			get
			{
				Guid result = FindContent("Fallback");
				if (Guid.Empty == result)
				{
					return null;
				}
				return result.ToString();
			}
			set
			{
				// Same normalization and parsing as AlternateContentUniqueId, under the "Fallback"
				// role.
				var fallbackUniqueId = value == Guid.Empty.ToString() ? null : value;
				if (fallbackUniqueId != FallbackContentUniqueId)
				{
					SetContent("Fallback", string.IsNullOrEmpty(fallbackUniqueId) ? Guid.Empty : new Guid(fallbackUniqueId), "Fallback content");
				}
			}
		}

		private bool _forwardFallbackPlayBehaviors = true;

		[ExternalProperty("property_forwardFallbackPlayBehaviors", ExternalPropertyAttribute.TabType.Caching, 140, "fallback")]
		public virtual bool ForwardFallbackPlayBehaviors
		{
			get
			{
				return _forwardFallbackPlayBehaviors;
			}
			set
			{
				ProcessChange(ref _forwardFallbackPlayBehaviors, value, "Forward fallback play behaviors");
			}
		}


		/// <summary>
		/// Unlike the alternate and fallback ids, this id is exposed as a Guid, so no text
		/// conversion is involved.
		/// </summary>
		public virtual Guid DetailContentUniqueId
		{
			get
			{
				return FindContent("Detail");
			}
			set
			{
				if (value != DetailContentUniqueId)
				{
					SetContent("Detail", value, "Detail content");
				}
			}
		}
		#endregion

		#region Animation

		private EventListAnimation _animation = new EventListAnimation();
		[ExternalProperty("property_autoHighlighting")]
		public virtual EventListAnimation Animation
		{
			get
			{
				return _animation;
			}
			set
			{
				// A null assignment is replaced by a fresh EventListAnimation, and afterwards the
				// held animation is pointed back at this content through its EventListContent
				// property.
				if (value == null)
				{
					value = new EventListAnimation();
				}
				ProcessChange(ref _animation, value, "Auto-highlighting", BaseLevel.Changed);
				_animation.EventListContent = this;
			}
		}
		#endregion

		#region joins

		/// <summary>
		/// The list instance itself is never replaced; the Joins setter hands it and the new
		/// sequence to ProcessListChange.
		/// </summary>
		private readonly IList<JoinedDataSet> _joins = new List<JoinedDataSet>();

		[XmlIgnore]
		[ExternalProperty("property_joins")]
		public virtual IEnumerable<JoinedDataSet> Joins
		{
			get
			{
				return _joins;
			}
			set
			{
				ProcessListChange(_joins, value, "Joins");
			}
		}

		/// <summary>
		/// XML form of Joins, which is XmlIgnore. Each get returns a new array snapshot, and the
		/// setter copies the input into a new list before passing it to Joins.
		/// </summary>
		public virtual JoinedDataSet[] JoinedDataSets
		{
			get
			{
				return Joins.ToArray();
			}
			set
			{
				Joins = new List<JoinedDataSet>(value);
			}
		}

		#endregion

		#region Interactive
		
		public override IEnumerable<InteractiveClickBehavior> ClickBehaviors
		{
			get
			{
				// Builds a new list on each call. For a free-form layout, its own behaviors and
				// those of each highlighted item come first. Then come footers, titles, item
				// fields and the item data inside each group-by band.
				List<InteractiveClickBehavior> behaviors = new List<InteractiveClickBehavior>();
				
				var freeFormLayout = Layout as FreeFormEventListLayout;
				if (freeFormLayout != null)
				{
					behaviors.AddRange(freeFormLayout.ClickBehaviors);
					
					foreach (var highlightedItemData in freeFormLayout.HighlightedItemData)
					{
						behaviors.AddRange(highlightedItemData.ClickBehaviors);
					}
				}

				foreach (var footer in Layout.FooterData)
				{
					behaviors.AddRange(footer.ClickBehaviors);
				}

				foreach (var title in Layout.TitleData)
				{
					behaviors.AddRange(title.ClickBehaviors);
				}

				foreach (var @field in Layout.ItemData)
				{
					behaviors.AddRange(@field.ClickBehaviors);
				}

				foreach (var band in Layout.GroupByBands)
				{
					foreach (var data in band.ItemData)
					{
						behaviors.AddRange(data.ClickBehaviors);
					}
				}

				return behaviors;
			}
		}
		#endregion

		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				// Extends the base dependents with the animation, data format and layout when they
				// are set, plus every joined data set.
				var dependents = new List<ILevel>(base.DependentPersistentItems);
				if (Animation != null)
				{
					dependents.Add(Animation);
				}
				if (DataFormat != null)
				{
					dependents.Add(DataFormat);
				}
				if (Layout != null)
				{
					dependents.Add(Layout);
				}
				dependents.AddRange(Joins);

				return dependents;
			}
		}

		#region IDataParser implementation

		/// <summary>
		/// These IDataParser members read the current Layout each time, so replacing Layout changes
		/// the fields, filter, bands, shuffle and sort rules callers see.
		/// </summary>
		public virtual IEnumerable<string> DistinctFields
		{
			get
			{
				return Layout.DistinctFields;
			}
		}

		public virtual BooleanValue Filter
		{
			get
			{
				return Layout.Filter;
			}
		}

		public virtual IEnumerable<EventListBand> GroupByBands
		{
			get
			{
				return Layout.GroupByBands;
			}
		}

		public virtual bool HasAlternateContent
		{
			get
			{
				// Both checks use the string ids, which are null when no content is linked.
				return !Forms.IsNullOrEmptyGuid(AlternateContentUniqueId);
			}
		}

		public virtual bool HasFallbackContent
		{
			get
			{
				return !Forms.IsNullOrEmptyGuid(FallbackContentUniqueId);
			}
		}

		public virtual ShuffleProperties ShuffleProperties
		{
			get
			{
				return Layout.ShuffleProperties;
			}
		}

		public virtual IEnumerable<EventListSortRule> SortRules
		{
			get
			{
				return Layout.SortRules;
			}
		}
		#endregion

		public override void Assign(Object source)
		{
			// Self-assignment is skipped. A source that is not an EventListContent makes the cast
			// throw InvalidCastException after base.Assign has already run.
			if (this != source)
			{
				base.Assign(source);
				var obj = (EventListContent)source;
				// With Cloning set, the animation, format, layout and joins are cloned; otherwise
				// the same objects are shared with the source. Every value goes through the public
				// setters and their change handling.
				Animation = (Cloning) ? Clone(obj.Animation) : obj.Animation;
				DataFormat = (Cloning) ? Clone(obj.DataFormat) : obj.DataFormat;
				Layout = (Cloning) ? Clone(obj.Layout) : obj.Layout;
				Joins = (Cloning) ? CloneEnumerable(obj.Joins) : obj.Joins;
				PageDuration = obj.PageDuration;
				PageDurationVariableName = obj.PageDurationVariableName;
				UsePageDuration = obj.UsePageDuration;
				// PagingStyle is not copied because it is derived from these three flags.
				PaginateOnHorizontalSwipe = obj.PaginateOnHorizontalSwipe;
				PaginateOnVerticalSwipe = obj.PaginateOnVerticalSwipe;
				IsPaginationContinuous = obj.IsPaginationContinuous;

				// Linked ids are copied through the string and Guid properties, which turn them
				// back into SetContent calls.
				AlternateContentUniqueId = obj.AlternateContentUniqueId;
				DetailContentUniqueId = obj.DetailContentUniqueId;
				ForwardPlayBehaviors = obj.ForwardPlayBehaviors;
				StaleDuration = obj.StaleDuration;
				FallbackContentUniqueId = obj.FallbackContentUniqueId;
				ForwardFallbackPlayBehaviors = obj.ForwardFallbackPlayBehaviors;
			}
		}
	}
}
