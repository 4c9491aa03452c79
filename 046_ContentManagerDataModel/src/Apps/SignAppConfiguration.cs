/*
 * Holds a sign app's user-set parameter values in two dictionaries: an approved set and a working
 * set used while the item is edited under workflow. CreateWorkingCopy copies the approved set into
 * the working set and sets IsOriginalItem to false, so EffectiveParameters then reads and writes
 * the working set until DeleteWorkingCopy switches it back. Name and UniqueId come from Parent
 * whenever one is set. The content-reference methods parse each content feed parameter's string
 * value into a table of rows, then look for, or strip out, rows whose ContentId matches a given
 * Guid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using ZalvaTro.Base;
using ZalvaTro.Contracts;
using ZalvaTro.Serialization;
using static Logging;
using ContentManager.Util;

// ReSharper disable once CheckNamespace
namespace ContentManager.DataModel.Apps
{
    /// <summary>
    /// A set of user-specified values for the implementation, including content and meta parameters, but not resource parameters.
    /// </summary>
    public class SignAppConfiguration : BaseLevel, IWorkflowItem, IParameterized
    {
        #region field(s)

        private string _displayName;
        /// <summary>
        /// Both parameter dictionaries are built with Event.Comparer, so key lookups such as the
        /// TryGetValue in ParameterValueToTableData follow that comparer's rules.
        /// </summary>
        private IDictionary<string, string> _parameters = new Dictionary<string, string>(Event.Comparer);
        private IDictionary<string, string> _workingParameters = new Dictionary<string, string>(Event.Comparer);
        private Workflow _workflowInfo;
        private ApprovalStatus _workflowStatus;
        /// <summary>
        /// Starts true, so a new configuration reads and writes Parameters through
        /// EffectiveParameters until CreateWorkingCopy is called.
        /// </summary>
        private bool _isOriginalItem = true;
        private Guid _relatedItemId = Guid.Empty;
        #endregion

        #region public properties

        [ExternalProperty("property_name")]
        public virtual string DisplayName
        {
            get { return this._displayName; }
            set { ProcessChange(ref this._displayName, value, "Display name"); }
        }

        /// <summary>
        /// Return the working or approved set of parameters, depending on the mode.
        /// </summary>
        /// <remarks>WORKFLOW</remarks>
        [XmlIgnore]
        public virtual IDictionary<string, string> EffectiveParameters
        {
            // Example: after CreateWorkingCopy, IsOriginalItem is false, so this returns
            // WorkingParameters. After DeleteWorkingCopy it returns Parameters again.
            get { return _isOriginalItem ? Parameters : WorkingParameters; }
            set
            {
                // The setter picks its target by the same flag, so assignments always land in the
                // set that the getter currently returns.
                if (_isOriginalItem)
                {
                    Parameters = value;
                }
                else
                {
                    WorkingParameters = value;
                }
            }
        }

        /// <summary>
        /// Parameter values for the sign app.
        /// </summary>
        /// <remarks>The index meta parameter is not directly included, but is stored in the DisplayName property.</remarks>
        [XmlIgnore]
        [ExternalProperty("property_parameters")]
        public virtual IDictionary<string, string> Parameters
        {
            get { return _parameters; }
            set { ProcessDictionaryChange(_parameters, value, "Parameters"); }
        }
        
        public virtual void SetDbSerializableParameters(string dbParameters)
        {
            // Fills the existing _parameters instance from a JSON string instead of going through
            // the Parameters setter, so the Event.Comparer of the field is kept.
            JsonDictionarySerializer.Deserialize(dbParameters, _parameters);
        }

        public virtual SerializableDictionary<string, string> SerializableParameters
        {
            // Builds a new SerializableDictionary from Parameters on every read.
            get { return new SerializableDictionary<string, string>(Parameters); }
            set
            {
                // Refills _parameters in place rather than replacing it. A null value leaves it
                // empty, and Add throws ArgumentException if two incoming keys match under
                // Event.Comparer.
                _parameters.Clear();
                if (value != null)
                {
                    foreach (var parameterItem in value)
                    {
                        _parameters.Add(parameterItem.Key, parameterItem.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Working parameter values for the sign app.
        /// </summary>
        /// <remarks>The index meta parameter is not directly included, but is stored in the DisplayName property.</remarks>
        [XmlIgnore]
        public virtual IDictionary<string, string> WorkingParameters
        {
            get { return _workingParameters; }
            set { ProcessDictionaryChange(_workingParameters, value, "Working Parameters"); }
        }

        /// <summary>
        /// Working parameter values for serialization.
        /// </summary>
        public virtual SerializableDictionary<string, string> SerializableWorkingParameters
        {
            get { return new SerializableDictionary<string, string>(WorkingParameters); }
            set
            {
                // Same in-place refill as SerializableParameters, applied to the working set.
                _workingParameters.Clear();
                if (value != null)
                {
                    foreach (var parameterItem in value)
                    {
                        _workingParameters.Add(parameterItem.Key, parameterItem.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Set up parameter values for editing. 
        /// Copies Parameters to WorkingParameters.
        /// Sets IsOriginalItem = false, RelatedId = UniqueId.
        /// </summary>
        public virtual void CreateWorkingCopy()        
        {
            // Runs while IsOriginalItem is still true; the working set starts as a clone of the
            // approved values. RelatedItemId takes UniqueId, which is the parent's id when Parent
            // is set.
            WorkingParameters = CloneDictionary(_parameters);
            this.RelatedItemId = this.UniqueId;
            this.IsOriginalItem = false;
        }
        
        public virtual void DeleteWorkingCopy()
        {
            // After this, IsOriginalItem is true again, so EffectiveParameters points back at
            // Parameters and HasWorkingCopy reports false.
            WorkingParameters = null;
            this.RelatedItemId = Guid.Empty;
            this.IsOriginalItem = true;
        }

        public override string Name
        {
            get
            {
                // Delegates to Parent so the configuration shows its owner's name. The empty
                // setter discards any assigned value.
                if (Parent != null)
                {
                    return Parent.Name;
                }
                return base.Name;
            }

            set
            {
            }
        }

        public override Guid UniqueId
        {
            get
            {
                // Returns the parent's id when a parent exists, so the configuration and its owner
                // share one identity.
                if (Parent != null)
                {
                    return Parent.UniqueId;
                }
                return base.UniqueId;
            }
        }

        #endregion //public accessor(s)

        public override bool Equals(object that)
        {
            // Equality requires the exact same runtime type. It compares both dictionaries,
            // DisplayName, the workflow status and info, IsOriginalItem and RelatedItemId; it does
            // not compare Name or UniqueId.
            if (ReferenceEquals(this, that)) return true;

            var result = false;

            var thatConfig = that as SignAppConfiguration;

            if ((thatConfig != null) &&
                (GetType() == thatConfig.GetType()))
            {
                var components1 = Parameters;
                var components2 = thatConfig.Parameters;

                var components1Equal = EqualsHelpers.DictionaryEquals(components1, components2);

                var components1Working = WorkingParameters;
                var components2Working = thatConfig.WorkingParameters;

                var components1WorkingEqual = EqualsHelpers.DictionaryEquals(components1Working, components2Working);

                result = components1Equal &&
                           components1WorkingEqual &&
                           DisplayName == thatConfig.DisplayName  &&
                           WorkflowStatus == thatConfig.WorkflowStatus &&
                           EqualsHelpers.ObjectEquals(WorkflowInfo, thatConfig.WorkflowInfo) &&
                           IsOriginalItem == thatConfig.IsOriginalItem &&
                           RelatedItemId == thatConfig.RelatedItemId;

            }

            return result;
        }
        public override int GetHashCode()
        {
            // Hashes the same fields that Equals compares.
            var hash1 = HashHelper.GetHashCode(Parameters);
            var hash2 = HashHelper.GetHashCode(WorkingParameters);
            var hash3 = HashHelper.GetHashCode(DisplayName, WorkflowInfo, WorkflowStatus, IsOriginalItem, RelatedItemId);

            return HashHelper.GetHashCode(hash1, hash2, hash3);
        }

        public override void Assign(object source)
        {
            if (!ReferenceEquals(this, source))
            {
                base.Assign(source);
                // The cast throws InvalidCastException if a non-null source is not a
                // SignAppConfiguration. When Cloning is false, the source's own dictionary and
                // WorkflowInfo instances are handed to the setters.
                var sourceInstance = (SignAppConfiguration)source;
                this.DisplayName = sourceInstance.DisplayName;

                Parameters = Cloning ? CloneDictionary(sourceInstance.Parameters) : sourceInstance.Parameters;
                WorkingParameters =  Cloning ? CloneDictionary(sourceInstance.WorkingParameters) : sourceInstance.WorkingParameters;

                this.WorkflowInfo = Cloning? Clone(sourceInstance.WorkflowInfo): sourceInstance.WorkflowInfo;
                this.WorkflowStatus = sourceInstance.WorkflowStatus;
                this.IsOriginalItem = sourceInstance.IsOriginalItem;
                this.RelatedItemId = sourceInstance.RelatedItemId;
            }

        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                var items = new List<ILevel>(base.DependentPersistentItems);
                // WorkflowInfo is listed as a dependent persistent item only when it is present.
                if (this.WorkflowInfo != null)
                {
                    items.Add(WorkflowInfo);
                }

                return items;

            }
        }

        #region IWorkflowItem

        /// <summary>
        /// Current approval status of this item
        /// </summary>
        public virtual ApprovalStatus WorkflowStatus
        {
            get { return _workflowStatus; }
            set { ProcessChange(ref _workflowStatus, value, "WorkflowStatus"); }
        }

        /// <summary>
        /// Information about the working copy of the current workflow item.
        /// </summary>
        public Workflow WorkflowInfo
        {
            get { return _workflowInfo; }
            set { ProcessChange(ref _workflowInfo, value, "WorkflowInfo"); }
        }

        /// <summary>
        /// True if this is the published item
        /// </summary>
        public virtual bool IsOriginalItem
        { 
            get { return _isOriginalItem; }
            set { ProcessChange(ref _isOriginalItem, value, "IsOriginalItem"); }
        }

        /// <summary>
        /// Related Item Id.        
        /// If IsOriginalItem is true, this item has a working copy with the same RelatedItemId.
        /// If IsOriginalItem is false, RelatedItemId = UniqueId.
        /// If this is not currently being edited, RelatedItemId = Guid.Empty.
        /// </summary>
        public virtual Guid RelatedItemId
        {
            get { return _relatedItemId; }
            set { ProcessChange(ref _relatedItemId, value, "RelatedItemId"); }
        }

        /// <summary>
        /// True if this item is the Approved version of the sign app.
        /// </summary>
        public virtual bool IsApproved
        {
            get
            {
                return WorkflowStatus == ApprovalStatus.Approved;
            }
        }
        #endregion //IWorkflowItem

        public virtual bool HasWorkingCopy
        {
            // A working set that is null or has no entries counts as no working copy.
            get { return (WorkingParameters != null) && WorkingParameters.Any(); }
        }

        public override bool NameSpecified
        {
            // Always false; under XmlSerializer's "Specified" convention this keeps Name, which is
            // taken from Parent when one is set, out of serialized output.
            get { return false; }
        }

        #region Methods dealing with history

        public virtual bool HasContentReference(Guid contentIdToCheck, IEnumerable<SignAppMetaParameter> metaParameters)
        {
            bool result;
            // While a working copy exists, a reference in either the working set or the approved
            // set counts. Otherwise only the approved set is checked.
            if (HasWorkingCopy)
            {
                result = HasContentReference(contentIdToCheck, metaParameters, WorkingParameters) ||
                         HasContentReference(contentIdToCheck, metaParameters, Parameters);
            }
            else
            {
                result = HasContentReference(contentIdToCheck, metaParameters, Parameters);
            }

            return result;
        }

        public virtual bool HasApprovedContentReference(Guid contentIdToCheck, IEnumerable<SignAppMetaParameter> metaParameters)
        {
            // Checks only the approved Parameters and ignores any working copy.
            return HasContentReference(contentIdToCheck, metaParameters, Parameters);
        }

        private bool HasContentReference(Guid contentIdToCheck, IEnumerable<SignAppMetaParameter> metaParameters, IDictionary<string, string> parameters)
        {
            var result = false;
            // A null metaParameters yields false. Only meta parameters whose Control is
            // ContentFeed are examined.
            if (metaParameters != null)
            {
                var feedParameters = metaParameters.Where(x => x.Control == SignAppMetaParameter.ControlType.ContentFeed);
                foreach (var feedParameter in feedParameters)
                {
                    var tableItems = ParameterValueToTableData(parameters, feedParameter);

                    foreach (var tableRow in tableItems)
                    {
                        string contentIdValue;
                        Guid contentId;

                        // Example: a row with ContentId holding the text of contentIdToCheck
                        // matches. Rows with no ContentId key, or whose value does not parse as a
                        // Guid, are skipped. The break leaves only the row loop, but result stays
                        // true.
                        if (tableRow.TryGetValue("ContentId", out contentIdValue) && Guid.TryParse(contentIdValue, out contentId) && (contentId == contentIdToCheck))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Remove any references to the given content id in any of the content feed parameters.
        /// </summary>
        /// <param name="contentIdToCheck"></param>
        /// <param name="metaParameters"></param>
        /// <returns>True if parameters were modified in this way.</returns>
        public virtual bool RemoveContentReference(Guid contentIdToCheck, IEnumerable<SignAppMetaParameter> metaParameters)
        {
            var isModified = false;

            // Works on EffectiveParameters, so while a working copy is active only the working set
            // is edited.
            var parameters = this.EffectiveParameters;

            if (metaParameters != null)
            {
                var feedParameters = metaParameters.Where(x => x.Control == SignAppMetaParameter.ControlType.ContentFeed);
                foreach (var feedParameter in feedParameters)
                {
                    List<IDictionary<string, string>> tableItems = ParameterValueToTableData(parameters, feedParameter);
                    // Feeds with no parsed rows are left alone. Any non-empty table is written
                    // back after matching rows are removed.
                    if (tableItems.Any())
                    {
                        tableItems.RemoveAll(x =>
                        {
                            return x.TryGetValue("ContentId", out var contentIdValue) &&
                                Guid.TryParse(contentIdValue, out var contentId) &&
                                (contentId == contentIdToCheck);
                        });

                        if (JsonSerializer.TryConvertTableToJsonAssociativeArrays(tableItems, out var contentFeedValue))
                        {
                            // Writes straight into the dictionary through the indexer, not through
                            // a property setter, which is why the change is recorded explicitly
                            // below.
                            parameters[feedParameter.Name] = contentFeedValue;
                            isModified = true;
                        }
                        else
                        {
                            Logger.Warn("RemoveContentReference:  error converting modified table to content feed string parameter.");
                        }
                    }
                }

                if (isModified)
                {
                    // Records the change under "Parameters" even when the working set was the one
                    // edited.
                    MarkChanged("Parameters");                    
                }
            }

            return isModified;
        }

        private static List<IDictionary<string, string>> ParameterValueToTableData(IDictionary<string, string> parameters, SignAppMetaParameter metaParam)
        {
            // If the key is absent, parameterValue stays null, so a missing or blank value yields
            // an empty list with no warning. Only a non-blank value that fails to parse logs a
            // warning.
            parameters.TryGetValue(metaParam.Name, out var parameterValue);

            var tableItems = new List<IDictionary<string, string>>();
            if (!string.IsNullOrWhiteSpace(parameterValue) && !JsonSerializer.TryParseJsonAssociativeArraysAsTable(parameterValue, out tableItems))
            {
                Logger.Warn($"Error converting content feed string parameter to table '{parameterValue}'.");
            }

            return tableItems;
        }

        #endregion
    }
}
