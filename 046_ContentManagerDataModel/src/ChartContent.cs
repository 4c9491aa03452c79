/*
 * Describes chart content that is downloaded from a URL. It carries a chart layout, a data format,
 * joined data sets and optional alternate and fallback content, and each change passes through the
 * base class's change helpers. Alternate and fallback references are held by the base as Guids
 * under the keys "Alternate" and "Fallback", and are exposed here as strings, with null meaning
 * none. Filter, sort and shuffle settings are read from Layout. Assign copies every setting,
 * deep-copying DataFormat, Joins and Layout only while Cloning is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel {
	[Serializable]
	public class ChartContent : Content, IUpdatable, IDataParser, IJoinable, IStaleContentProvider, IAlternateContentProvider, IDataRetrieverProperties {
		private ChartLayout _layout = new ChartLayout();
		private DataFormat _dataFormat = new XmlDataFormat();
		private bool _forwardPlayBehaviors = true;
		private TimeSpan _staleDuration = TimeSpan.Zero;
		private bool _forwardFallbackPlayBehaviors = true;
		private readonly IList<JoinedDataSet> _joins = new List<JoinedDataSet>();

		[XmlIgnore]
		public virtual bool FilterEnabled { get; set; } = true;

		#region Properties

		/// <summary>
		/// Passes DownloadSource to Content as the deployment behavior.
		/// </summary>
		public ChartContent() : base(DeploymentBehavior.DownloadSource) { }

		public override bool IsUrlBased() {
			return true;
		}

		/// <summary>
		/// Height, Width and BackColorHtml are overridden only to add XmlIgnore; reads and writes
		/// go straight to Content.
		/// </summary>
		[XmlIgnore]
		public override int Height
		{
			get => base.Height;
			set => base.Height = value;
		}

		[XmlIgnore]
		public override int Width
		{
			get => base.Width;
			set => base.Width = value;
		}

		[XmlIgnore]
		public override string BackColorHtml {
			get => base.BackColorHtml;
			set => base.BackColorHtml = value;
		}

		protected override TimeSpan GetDefaultUpdateInterval() {
			return TimeSpan.FromMinutes(15);
		}

		[ExternalProperty("property_layout")]
		public virtual ChartLayout Layout {
			get => _layout;
			set => ProcessAssociationChange(ref _layout, value, "Layout");
		}

		[ExternalProperty("property_dataFormat")]
		public virtual DataFormat DataFormat {
			get => _dataFormat;
			set => ProcessChange(ref _dataFormat, value, "Data format", Changed);
		}

		[ExternalProperty(
			popupText: "property_alternateContent",
			tabType: ExternalPropertyAttribute.TabType.Caching,
			sequence: 100,
			category: "alternate")]
		public virtual string AlternateContentUniqueId {
			get {
				// A stored Guid.Empty reads back as null.
				var contentId = FindContent("Alternate");
				return Guid.Empty == contentId? null : contentId.ToString();
			}
			set {
				// The string form of Guid.Empty counts as null. SetContent runs only when the
				// normalised value differs from the current one, and a non-empty string that isn't
				// a Guid makes the Guid constructor throw.
				var valueString = (value == Guid.Empty.ToString()) ? null : value;
				if (valueString != AlternateContentUniqueId) {
					SetContent("Alternate",
						string.IsNullOrEmpty(valueString) ? Guid.Empty : new Guid(valueString),
						"Alternate content");
				}
			}
		}

		[ExternalProperty(
			popupText: "property_forwardPlayBehaviors",
			tabType: ExternalPropertyAttribute.TabType.Caching,
			sequence: 110,
			category: "alternate")]
		public virtual bool ForwardPlayBehaviors {
			get => _forwardPlayBehaviors;
			set => ProcessChange(ref _forwardPlayBehaviors, value, "Forward play behaviors");
		}

		[XmlIgnore]
		[ExternalProperty(
			popupText: "property_staleDuration",
			tabType: ExternalPropertyAttribute.TabType.Caching,
			include: false,
			sequence: 100,
			category: "fallback",
			durationFormat: true)]
		public virtual TimeSpan StaleDuration {
			get => _staleDuration;
			// Duration() stores the absolute value, so setting -00:05:00 keeps 00:05:00.
			set => ProcessChange(ref _staleDuration, value.Duration(), "Stale duration");
		}

		/// <summary>
		/// Storage sees the duration as ticks because StaleDuration is XmlIgnore. This setter
		/// writes the field directly and skips ProcessChange.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public virtual long StaleDurationTicks
		{
			get => StaleDuration.Ticks;
			set => _staleDuration = TimeSpan.FromTicks(value);
		}

		[ExternalProperty(
			popupText: "property_fallbackContent",
			tabType: ExternalPropertyAttribute.TabType.Caching,
			sequence: 130,
			category: "fallback")]
		public virtual string FallbackContentUniqueId {
			get {
				var contentId = FindContent("Fallback");
				return Guid.Empty == contentId? null : contentId.ToString();
			}
			set {
				var valueString = (value == Guid.Empty.ToString()) ? null : value;
				// Same normalisation as AlternateContentUniqueId, but under the "Fallback" key.
				if (valueString != FallbackContentUniqueId) {
					SetContent("Fallback",
						string.IsNullOrEmpty(valueString) ? Guid.Empty : new Guid(valueString),
						"Fallback content");
				}
			}
		}

		[ExternalProperty(
			popupText: "property_forwardFallbackPlayBehaviors",
			tabType: ExternalPropertyAttribute.TabType.Caching,
			sequence: 140,
			category: "fallback")]
		public virtual bool ForwardFallbackPlayBehaviors {
			get => _forwardFallbackPlayBehaviors;
			set => ProcessChange(ref _forwardFallbackPlayBehaviors, value, "Forward fallback play behaviors");
		}

    [XmlIgnore]
    [ExternalProperty("property_joins")]
		public virtual IEnumerable<JoinedDataSet> Joins {
			get => _joins;
			// ProcessListChange refills the readonly list instead of replacing it, so the getter
			// always returns the same list instance.
			set => ProcessListChange(_joins, value, "Joins");
		}

		public virtual JoinedDataSet[] JoinedDataSets
		{
			// Array form for XML, since Joins is XmlIgnore. The setter copies into a new list and
			// goes through Joins, so a null array throws in the List constructor.
			get => Joins.ToArray();
			set => Joins = new List<JoinedDataSet>(value);
		}

		/// <summary>
		/// DistinctFields and GroupByBands are always null for charts. Filter, ShuffleProperties
		/// and SortRules are read through Layout, so they need Layout to be set.
		/// </summary>
		public virtual IEnumerable<string> DistinctFields => null;
		public virtual BooleanValue Filter => Layout.Filter;
		public virtual IEnumerable<EventListBand> GroupByBands => null;
		public virtual bool HasAlternateContent => !Forms.IsNullOrEmptyGuid(AlternateContentUniqueId);
		public virtual bool HasFallbackContent => !Forms.IsNullOrEmptyGuid(FallbackContentUniqueId);
		public virtual ShuffleProperties ShuffleProperties => Layout.ShuffleProperties;
		public virtual IEnumerable<EventListSortRule> SortRules => Layout.SortRules;

		/// <summary>
		/// Adds DataFormat and Layout when present, plus every join, to the base's dependents.
		/// </summary>
		protected override IList<ILevel> DependentPersistentItems {
			get {
				var dependents = new List<ILevel>(base.DependentPersistentItems);
				if(DataFormat != null) {
					dependents.Add(DataFormat);
				}
				if(Layout != null) {
					dependents.Add(Layout);
				}

				dependents.AddRange(Joins);

				return dependents;
			}
		}

		#endregion

		#region ICloneable Members

		public override void Assign(object source) {
			// Assigning an instance to itself does nothing.
			if(this != source) {
				base.Assign(source);
				var chartContent = (ChartContent)source;
				AlternateContentUniqueId = chartContent.AlternateContentUniqueId;
				// With Cloning set, DataFormat, Joins and Layout are deep-copied; otherwise the
				// target shares the source's objects.
				DataFormat     = Cloning ? this.Clone(chartContent.DataFormat) : chartContent.DataFormat;
				FallbackContentUniqueId = chartContent.FallbackContentUniqueId;
				ForwardFallbackPlayBehaviors = chartContent.ForwardFallbackPlayBehaviors;
				ForwardPlayBehaviors = chartContent.ForwardPlayBehaviors;
				Joins = Cloning ? this.CloneEnumerable(chartContent.Joins) : chartContent.Joins;
				Layout = Cloning ? this.Clone(chartContent.Layout) : chartContent.Layout;
				StaleDuration = chartContent.StaleDuration;
			}
		}

		#endregion ICloneable Members
	}
}
