using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Variables;
using ZALVATRO.ContentManagerShared.Conditions;

namespace ContentManager.UI.ViewModels.Search
{
    /// <summary>
    /// Searches the resource files configured in the database settings for variable values that
    /// match the user's filters, then turns the matching unique ids into channel and player
    /// results.
    /// </summary>
    public class FindFromResourcesViewModel : FindViewModel
    {
        private const string KeyFieldName = "Key";
        private const string ValueFieldName = "Value";

        public FindFromResourcesViewModel(IDataLookupHelper dataHelper)
            : base(dataHelper)
        {
            VariablesFilterCriteriaViewModel = new VariablesFilterViewModel();
        }

        public VariablesFilterViewModel VariablesFilterCriteriaViewModel { get; private set; }

        /// <summary>
        /// Fills the filter's variable-name choices. The set removes duplicate names across
        /// resources, and the names are passed on in sorted order. With no settings the list is
        /// loaded empty.
        /// </summary>
        public void FetchVariableNames()
        {
            try
            {
                StatusText = "Fetching variable names from resource files.";

                ISet<string> variableNames = new HashSet<string>();
                if (DataHelper.Settings != null)
                {
                    foreach (VariableDefinition def in ResourcesAndVariablesHelper.FetchResourcesForDatabaseSettings(DataHelper, Signage.Settings.DownloadService))
                    {
                        variableNames.Add(def.Name);
                    }
                }

                VariablesFilterCriteriaViewModel.LoadVariableNames(variableNames.OrderBy(x => x));
                StatusText = string.Empty;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Unexpected error in FetchVariableNames.", ex);
            }
        }

        protected override void Find()
        {
            this.ClearResults();
            this.FindInternal();
        }

        /// <summary>
        /// A filter value holding two or more comma-separated entries becomes an OR of prefix
        /// matches. For example "5,50" matches any value starting with "5" or "50". A single entry,
        /// or an empty or whitespace value, falls back to a single prefix match on the raw filter
        /// text.
        /// </summary>
        private FilterEvaluator CreateFilterEvaluator(FilterItem filterItem)
        {
            string[] possibleValues = null;
            if (!string.IsNullOrWhiteSpace(filterItem.FilterValue))
                possibleValues = filterItem.FilterValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            if (possibleValues != null && possibleValues.Length > 1)
                return new OrFilterEvaluator(filterItem, possibleValues);

            return new BasicFilterEvaluator(filterItem);
        }

        /// <summary>
        /// Runs the whole search. Any exception is logged, and StatusText then keeps its last
        /// progress message.
        /// </summary>
        private void FindInternal()
        {
            try
            {
                StatusText = "Finding matching data in resources.";

                // note: the actual comparison work of key-value pairs is done in a private method,
                // which returns a list of matching unique ids for each variable name.
                Dictionary<string, ISet<string>> dict = this.FindMatchingItemsInResources();

                StatusText = "Finding matching players/channels.";

                // This method takes an IDictionary<string, ISet<string>>, where the key is a DeploymentId and the value is a collection of (currently matching) unique ids.
                // This means that, for any given DeploymentId, it will only include the matching unique ids (otherwise some Players or
                // Channels may be returned even if they do not actually match).
                IEnumerable<Channel> channels = this.DataHelper.FindChannelsAndMachinesForVariableValues(dict);
                foreach (Channel ch in channels)
                {
                    // Testing user access defined via a channel's group membership.
                    this.CheckAccessAndCreateSearchResult(ch);
                }

                StatusText = string.Empty;
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Unexpected exception in FindAsync.", ex);
            }
        }

        /// <summary>
        /// Returns, for each resource variable name, the unique ids whose rows pass every filter
        /// that applies to them. Once an id fails any filter it is excluded for the rest of that
        /// resource, even if it passed an earlier one.
        /// </summary>
        private Dictionary<string, ISet<string>> FindMatchingItemsInResources()
        {
            IEnumerable<ResourceInfo> resourceData = this.FetchResourceData();

            var filterItems = new Dictionary<string, FilterEvaluator>();
            foreach (FilterItem filter in this.VariablesFilterCriteriaViewModel.FilterItems)
            {
                // A later filter with the same FilterName replaces the earlier one.
                filterItems[filter.FilterName] = this.CreateFilterEvaluator(filter);
            }

            // Note: for each resource variable name, there can be multiple matches (find all players/channels with my_delay_a=5 or my_delay_a=50).
            var foundInResources = new Dictionary<string, ISet<string>>();

            // first pass: over each resource/channel variable (*not* size optimised)

            // We now have a collection of IEnumerable<Event>, one for each resource variable.
            // Each event will be where the Key (or Name?) equals the variable name, and the Value is one of the variable's defined values.

            foreach (ResourceInfo resource in resourceData)
            {
                if (resource.RetrievedData != null)
                {
                    string resourceVariableName = resource.VariableName; // the variable name from Channel.Variables.

                    // we can get the Key and Value from each Event instance.
                    string uniqueDataItem = null;
                    var invalidUniqueIds = new HashSet<string>();
                    var validUniqueIds = new HashSet<string>();

                    foreach (Event eventItem in resource.RetrievedData)
                    {
                        // Only rows with exactly three fields are used: Key, Value and one extra
                        // field that holds the unique id.
                        if (eventItem.HasFieldName(KeyFieldName) && eventItem.HasFieldName(ValueFieldName) && eventItem.FieldNames.Count == 3)
                        {
                            // The id field name is taken from the first qualifying row and reused
                            // for every later row of this resource.
                            if (string.IsNullOrWhiteSpace(uniqueDataItem))
                            {
                                uniqueDataItem = eventItem.FieldNames
                                    .Where(x => !KeyFieldName.Equals(x, StringComparison.InvariantCultureIgnoreCase) && !ValueFieldName.Equals(x, StringComparison.InvariantCultureIgnoreCase))
                                    .SingleOrDefault();
                            }

                            string uniqueDataItemValue = eventItem.Value(uniqueDataItem);
                            if (invalidUniqueIds.Contains(uniqueDataItemValue))
                                continue; // already checked this id and it is invalid/excluded.

                            string keyName = eventItem.Value(KeyFieldName);
                            string dataValue = eventItem.Value(ValueFieldName);

                            // if it is one of the variables specified in the user's search parameters, check it. Else ignore.
                            if (filterItems.ContainsKey(keyName))
                            {
                                if (filterItems[keyName].EvaluateValue(dataValue))
                                    validUniqueIds.Add(uniqueDataItemValue);
                                else
                                {
                                    // Removing the id from the valid set as well makes a single
                                    // failing key veto any keys that already passed for that id.
                                    invalidUniqueIds.Add(uniqueDataItemValue);
                                    validUniqueIds.Remove(uniqueDataItemValue);
                                }
                            }
                        }
                    }

                    // The entry is created only when there is at least one match, so variables
                    // with no matches are absent from the dictionary rather than mapped to empty
                    // sets.
                    if (!foundInResources.ContainsKey(resourceVariableName) && validUniqueIds.Any())
                    {
                        foundInResources[resourceVariableName] = new HashSet<string>();
                    }

                    foreach (string id in validUniqueIds)
                    {
                        foundInResources[resourceVariableName].Add(id);
                    }
                }
            }

            return foundInResources;
        }

        /// <summary>
        /// Builds one ResourceInfo for each resource that carries player metadata, in the same
        /// order as the retrieved data. The results are paired by index, so the retriever must
        /// yield its collections in the order the resources were added.
        /// </summary>
        private IEnumerable<ResourceInfo> FetchResourceData()
        {
            List<ResourceInfo> result = new List<ResourceInfo>();

            // This is a throwaway channel carrying the settings' variables, so the download
            // context can resolve resource variables without a real channel.
            Channel dummyChannel = new Channel();
            dummyChannel.Variables = this.DataHelper.Settings.Variables;

            IEnumerable<ResourceDataSource> allResources = this.DataHelper.Settings.Resources;

            ZalvaTro.Download.Context.BasicContext fakeContext = new ZalvaTro.Download.Context.BasicContext(dummyChannel, this.DataHelper);
            {
                // filter out resources that do not have player metadata.
                // we need to fetch the metadata and derive the XPath to be used with the downloader (retriever).
                List<ResourceDataSource> resourcesWithValues = new List<ResourceDataSource>();
                foreach (ResourceDataSource ds in allResources)
                {
                    string determinedVariableName, rootNodeName;
                    if (ds.ContainsPlayerMetadata(out determinedVariableName, out rootNodeName))
                    {
                        // we need a copy of the ResourceDataSource object because we will change its XPath.
                        ResourceDataSource clone = (ResourceDataSource)ds.Clone();
                        ((XmlDataFormat)clone.DataFormat).XPath = rootNodeName;
                        resourcesWithValues.Add(clone);
                        result.Add(new ResourceInfo(determinedVariableName));
                    }
                }

                if (resourcesWithValues.Any())
                {
                    fakeContext.Channel.Resources = resourcesWithValues;
                    using (ZalvaTro.Download.ResourceVariableRetriever cacheRetriever = new ZalvaTro.Download.ResourceVariableRetriever(fakeContext, Signage.Settings.DownloadService))
                    {
                        // collections of data in the nested enumeration will each be determined by the root node name of the underlying resource file.
                        var dataResults = cacheRetriever.Retrieve();
                        if (dataResults != null)
                        {
                            int i = 0;
                            foreach (var data in dataResults)
                            {
                                result[i++].RetrievedData = data;
                            }
                        }
                        else
                            result.Clear();
                    }
                }
            }

            return result;
        }

        private abstract class FilterEvaluator
        {
            public FilterEvaluator(FilterItem filterItem)
            {
                this.Filter = filterItem;
            }

            protected FilterItem Filter { get; private set; }

            public abstract bool EvaluateValue(string valueToEvaluate);
        }

        private class BasicFilterEvaluator : FilterEvaluator
        {
            public BasicFilterEvaluator(FilterItem filterItem)
                : base(filterItem)
            {
            }

            public override bool EvaluateValue(string valueToEvaluate)
            {
                // This is a case-insensitive prefix match, not an equality check. For example, the
                // filter "5" also matches "50".
                return valueToEvaluate.StartsWith(Filter.FilterValue, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        private class OrFilterEvaluator : FilterEvaluator
        {
            private readonly HashSet<string> _values = new HashSet<string>();

            public OrFilterEvaluator(FilterItem filterItem, IEnumerable<string> values)
                : base(filterItem)
            {
                if (values != null)
                {
                    foreach (string str in values)
                    {
                        // Entries are trimmed, so "5, 50" behaves like "5,50".
                        string trimmedStr = str.Trim();
                        if (trimmedStr.Length > 0)
                            _values.Add(trimmedStr);
                    }
                }
            }

            public override bool EvaluateValue(string valueToEvaluate)
            {
                bool validValue = false;
                foreach (string val in _values)
                {
                    validValue |= valueToEvaluate.StartsWith(val, StringComparison.InvariantCultureIgnoreCase);
                    if (validValue) break;
                }
                return validValue;
            }
        }

        private class ResourceInfo
        {
            public ResourceInfo(string variableName)
            {
                this.VariableName = variableName;
            }

            public IEnumerable<Event> RetrievedData { get; set; }

            public string VariableName { get; private set; }
        }
    }
}
