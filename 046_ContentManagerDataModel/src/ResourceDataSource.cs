/*
 * Describes a data source through a set of properties: a label, a filter, distinct field names, a
 * location URL, a data format, an update interval, joins and a key/value flag. Most setters pass
 * through the inherited ProcessChange or ProcessListChange. The two lists live in readonly fields
 * and are exposed as an enumerable, as a JSON string and as arrays for XML. Equals, GetHashCode
 * and Assign all cover the same set of persisted properties. ContainsPlayerMetadata reads a
 * variable placeholder out of an XML format's XPath. The trailing virtual properties return empty
 * or neutral defaults that derived classes may override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    /// <summary>Abstract class for all dynamic dataset representations.</summary>
    public class ResourceDataSource : BaseLevel, IJoinable, IDataRetrieverProperties
    {
        public const string CountVariableSuffix = ".Count";
        [XmlIgnore]
        public virtual bool FilterEnabled { get; set; } = true;

        #region Properties

        #region IRenamable members

        /// <summary>
        /// Always false. XmlSerializer treats a public bool named NameSpecified as the switch for
        /// whether a Name member is written.
        /// </summary>
        public override bool NameSpecified
        {
            get { return false; }
        }

        #endregion

        #region Label

        private string _label;

        [ExternalProperty("property_label")]
        public virtual string Label
        {
            get { return _label; }
            set { ProcessChange(ref _label, value); }
        }

        #endregion

        #region Filter

        private BooleanValue _filter;

        [ExternalProperty("property_filter")]
        public virtual BooleanValue Filter
        {
            get { return _filter; }
            set { ProcessChange(ref _filter, value); }
        }

        #endregion

        #region DistinctFields

        /// <summary>
        /// The field is readonly, so no setter can swap the instance. The enumerable, JSON and
        /// array views below all read this one list.
        /// </summary>
        private readonly IList<string> _distinctFields = new List<string>();

        [XmlIgnore, ExternalProperty("property_distinctFields")]
        public virtual IEnumerable<string> DistinctFields
        {
            get { return _distinctFields; }
            set { ProcessListChange(_distinctFields, value); }
        }

        [XmlIgnore]
        public virtual string DbSerializableDistinctFields
        {
            // Stores the same list as one JSON string for the database. The setter deserializes
            // into the existing list instead of replacing it.
            get { return JsonListSerializer.Serialize(_distinctFields); }
            set { JsonListSerializer.Deserialize(value, _distinctFields); }
        }

        #region XmlSerialization helpers

        [XmlArray("DistinctFields")]
        public virtual string[] SerializableDistinctFields
        {
            get
            {
                // Returns a fresh copy, so edits to the array do not reach the list. For example,
                // ["a","b"] gives a new string[2] holding both values.
                string[] serializableDistinctFields = new string[_distinctFields.Count];
                _distinctFields.CopyTo(serializableDistinctFields, 0);
                return serializableDistinctFields;
            }
            // Routes through DistinctFields and its change handling. A null array makes the List
            // constructor throw ArgumentNullException.
            set { DistinctFields = new List<string>(value); }
        }

        #endregion

        #endregion

        #region DynamicUrl

        /// <summary>
        /// New instances start with a URL using DeploymentBehavior.DownloadSource. XML writes it as
        /// ResourcesUrl.
        /// </summary>
        private DynamicUrl _dynamicUrl = new DynamicUrl(DeploymentBehavior.DownloadSource);

        [ExternalProperty("property_location"), XmlElement("ResourcesUrl")]
        public virtual DynamicUrl DynamicUrl
        {
            get { return _dynamicUrl; }
            set { ProcessChange(ref _dynamicUrl, value); }
        }

        #endregion

        #region DataFormat

        /// <summary>
        /// Defaults to an XmlDataFormat, the only format ContainsPlayerMetadata inspects.
        /// </summary>
        private DataFormat _dataFormat = new XmlDataFormat();

        [ExternalProperty("property_dataFormat"), XmlElement("ResourcesDataFormat")]
        public virtual DataFormat DataFormat
        {
            get { return _dataFormat; }
            set { ProcessChange(ref _dataFormat, value); }
        }

        #endregion

        #region UpdateInterval

        /// <summary>
        /// Defaults to 15 minutes. XML skips the TimeSpan and stores this value as ticks through
        /// UpdateIntervalTicks.
        /// </summary>
        private TimeSpan _updateInterval = TimeSpan.FromMinutes(15);

        [XmlIgnore, ExternalProperty("property_updateInterval")]
        public virtual TimeSpan UpdateInterval
        {
            get { return _updateInterval; }
            set { ProcessChange(ref _updateInterval, value); }
        }

        public virtual long UpdateIntervalTicks
        {
            // 15 minutes round-trips as 9,000,000,000 ticks.
            get { return _updateInterval.Ticks; }
            // Writes the field directly rather than through ProcessChange, unlike the
            // UpdateInterval setter.
            set { _updateInterval = TimeSpan.FromTicks(value); }
        }

        #endregion

        #region Joins

        private readonly IList<JoinedDataSet> _joins = new List<JoinedDataSet>();

        [ExternalProperty("property_joins"), XmlIgnore]
        public virtual IEnumerable<JoinedDataSet> Joins
        {
            get { return _joins; }
            set { ProcessListChange(_joins, value); }
        }

        public virtual JoinedDataSet[] JoinedDataSets
        {
            // An array snapshot of the joins used for XML. The setter copies the items and routes
            // them through Joins.
            get { return Joins.ToArray(); }
            set { Joins = new List<JoinedDataSet>(value); }
        }

        #endregion

        #region ContainsVariableValues

        private bool _containsVariableValues = true;

        [ExternalProperty("property_containsKeyValuePairs")]
        public virtual bool ContainsVariableValues
        {
            get { return _containsVariableValues; }
            set { ProcessChange(ref _containsVariableValues, value); }
        }

        public virtual bool ContainsPlayerMetadata(out string keyVariableName, out string xpathWithoutMarkup)
        {
            // Returns true only when DataFormat is an XmlDataFormat with both UseAttributes and
            // UseChildNodes set and its XPath holds a placeholder. For example, item[@key =
            // "{&var:Player}"] yields keyVariableName "Player" and xpathWithoutMarkup item[@key ].
            bool result = false;
            keyVariableName = null;
            xpathWithoutMarkup = null;
            XmlDataFormat xmlFormat = DataFormat as XmlDataFormat;

            if (xmlFormat != null && xmlFormat.UseAttributes && xmlFormat.UseChildNodes)
            {
                Match match = XPathMatcher.Match(xmlFormat.XPath);

                if (match.Success)
                {
                    // The pattern has one capture group, so a successful match has two groups: the
                    // whole match and the variable name.
                    if (match.Groups.Count == 2)
                    {
                        Group group = match.Groups[1];
                        result = true;
                        keyVariableName = group.Value;
                        // Strips every placeholder expression, while the name comes only from the
                        // first match.
                        xpathWithoutMarkup = Regex.Replace(xmlFormat.XPath, VariableExprRegEx, "");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Matches "=", optional whitespace, then a quoted {&amp;var:NAME} and captures NAME as
        /// word characters.
        /// </summary>
        private const string VariableExprRegEx = @"=\s*""{&var:(\w+)}""";
        /// <summary>
        /// Compiled once and shared by all instances.
        /// </summary>
        private static readonly Regex XPathMatcher = new Regex(VariableExprRegEx, RegexOptions.Compiled);
        #endregion

        #endregion

        #region Methods
        #region Equals, GetHashCode

        public override bool Equals(object obj)
        {
            // Any object that is not a ResourceDataSource, including null, is unequal. Subclass
            // instances pass the cast.
            ResourceDataSource other = obj as ResourceDataSource;

            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Compares the eight persisted properties. FilterEnabled and base-class state take no
            // part.
            return UpdateInterval.Equals(other.UpdateInterval)
                   && EqualsHelpers.ObjectEquals(DataFormat, other.DataFormat)
                   && EqualsHelpers.ObjectEquals(DynamicUrl, other.DynamicUrl)
                   && EqualsHelpers.ObjectEquals(Label, other.Label)
                   && EqualsHelpers.ObjectEquals(Filter, other.Filter)
                   && EqualsHelpers.ListEquals(DistinctFields, other.DistinctFields)
                   && EqualsHelpers.ListEquals(Joins, other.Joins)
                   && ContainsVariableValues == other.ContainsVariableValues;
        }

        public override int GetHashCode()
        {
            // Folds the same eight properties that Equals compares. The two list hashes are
            // combined with Label first, and that result is combined with the rest.
            int distinctFieldsHash = HashHelper.GetHashCode(DistinctFields);
            int joinsHash = HashHelper.GetHashCode(Joins);
            return HashHelper.GetHashCode(
                HashHelper.GetHashCode(distinctFieldsHash, joinsHash, Label),
                Filter,
                DynamicUrl,
                DataFormat,
                UpdateInterval,
                ContainsVariableValues);
        }

        #endregion

        public override void Assign(object source)
        {
            // Assigning an object to itself does nothing. Otherwise the base copies its own state
            // first.
            if (this != source)
            {
                base.Assign(source);
                // A source that is not a ResourceDataSource throws InvalidCastException here.
                ResourceDataSource sourceEvent = (ResourceDataSource) source;
                // When Cloning is set, reference members get copies. Otherwise they are shared,
                // though the list setters still keep this object's own list instances. Value
                // members are copied directly, and FilterEnabled is not copied.
                DynamicUrl = (Cloning) ? Clone(sourceEvent.DynamicUrl) : sourceEvent.DynamicUrl;
                DataFormat = (Cloning) ? Clone(sourceEvent.DataFormat) : sourceEvent.DataFormat;
                UpdateInterval = sourceEvent.UpdateInterval;
                Label = sourceEvent.Label;
                Filter = Cloning ? Clone(sourceEvent.Filter) : sourceEvent.Filter;
                DistinctFields = Cloning ? CloneEnumerable(sourceEvent.DistinctFields) : sourceEvent.DistinctFields;
                Joins = Cloning ? CloneEnumerable(sourceEvent.Joins) : sourceEvent.Joins;
                ContainsVariableValues = sourceEvent.ContainsVariableValues;
            }
        }

        /// <summary>Enumerates persistent items that are not owned by this object.</summary>
        /// <see cref="DependentPersistentItems" />
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Starts from a copy of the base items, then appends the joins, the URL, the
                // format and the filter in that order, skipping null members.
                List<ILevel> items = new List<ILevel>(base.DependentPersistentItems);
                items.AddRange(Joins);

                if (DynamicUrl != null)
                {
                    items.Add(DynamicUrl);
                }

                if (DataFormat != null)
                {
                    items.Add(DataFormat);
                }

                if (Filter != null)
                {
                    items.Add(Filter);
                }

                return items;
            }
        }

        #region VirtualResourceDataSource properties

        /// <summary>Enumerates the grouping bands associated with this data source content.</summary>
        public virtual IEnumerable<EventListBand> GroupByBands
        {
            get { return Enumerable.Empty<EventListBand>(); }
        }

        /// <summary>Indicates whether the data source has any associated alternate content.</summary>
        public virtual bool HasAlternateContent
        {
            get { return false; }
        }

        /// <summary>Indicates whether the data source has any associated fallback content.</summary>
        public virtual bool HasFallbackContent
        {
            get { return false; }
        }

        /// <summary>The amount of time consider the data from this data source 'stale'.</summary>
        public virtual TimeSpan StaleDuration
        {
            get { return TimeSpan.Zero; }
        }

        /// <summary>The properties that define the data source's shuffling behavior.</summary>
        public virtual ShuffleProperties ShuffleProperties
        {
            // Returns null rather than an empty object, so callers must check before use.
            get { return null; }
        }
        /// <summary>The set of ordering rules that can be applied to the data from this data source.</summary>
        public virtual IEnumerable<EventListSortRule> SortRules
        {
            get { return Enumerable.Empty<EventListSortRule>(); }
        }

        #endregion

        #endregion
    }
}
