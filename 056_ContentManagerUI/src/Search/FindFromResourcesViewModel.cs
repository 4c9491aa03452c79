using ContentManager.UI.ViewModels.Variables;
using ZalvaTro.Download.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ContentManager.UI.Search
{
	/// <summary>
	/// A view model for the find from resources dialog.
	/// </summary>
	public class FindFromResourcesViewModel : FindViewModel
	{
		private const string KeyFieldName = "Key";
		private const string ValueFieldName = "Value";

		/// <summary>
		/// Constructs a new instance of this view model.
		/// </summary>
		/// <param name="dataHelper"></param>
		public FindFromResourcesViewModel(ContentManager.DataModel.IDataLookupHelper dataHelper)
			: base(dataHelper) {
			VariablesFilterCriteriaViewModel = new VariablesFilterViewModel();
		}

        /// <summary>
        /// Gets the view model for the variables filter criteria.
        /// </summary>
        public VariablesFilterViewModel VariablesFilterCriteriaViewModel { get; private set; }

        /// <summary>
		/// Fetches the variable names for use in the variable filter.
		/// </summary>
		public void FetchVariableNames() {
			try {
				StatusText = "Fetching variable names from resource files.";
				var variableNames = new HashSet<string>();

				// Without settings no resources are read and the filter gets an empty name list.
				if (DataHelper.Settings != null) {
					IEnumerable<ZALVATRO.ContentManagerShared.Conditions.VariableDefinition> variables = ZALVATRO.ContentManagerShared.Conditions.ResourcesAndVariablesHelper.FetchResourcesForDatabaseSettings(DataHelper, Signage.Settings.DownloadService);
					foreach (var variable in variables) {
						variableNames.Add(variable.Name);
					}
				}

				// Give the results back to the WPF view.
				VariablesFilterCriteriaViewModel.LoadVariableNames(variableNames.OrderBy(x => x));

				StatusText = string.Empty;
			} catch (Exception ex) {
				Logging.Logger.Error("Unexpected error in FetchVariableNames.", ex);
			}
		}

		/// <summary>
		/// Invokes the search to occur.
		/// </summary>
		protected override void Find() {
			ClearResults();

			// The search runs on a worker thread; results and status reach the UI through
			// dispatcher calls and bindings.
			System.Threading.Tasks.Task.Factory.StartNew(() => FindAsync());
		}

		/// <summary>
		/// Determines if the search can occur based on the presence of filter values.
		/// </summary>
		/// <returns><c>true</c> if one or more filters have values, otherwise <c>false</c>.</returns>
		protected override bool CanFind() {
			// Enabled once any filter item exists, even one with an empty value.
			return VariablesFilterCriteriaViewModel.FilterItems.Any();
		}

		private FilterEvaluator CreateFilterEvaluator(FilterItem filterItem) {
			string[] values = null;
			// A value such as "a, b" splits into two entries and becomes an OR of prefix matches;
			// a single entry or blank value falls back to the basic evaluator.
			if (!string.IsNullOrWhiteSpace(filterItem.FilterValue)) {
				values = filterItem.FilterValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			}
			if (values != null && values.Length > 1) {
				return new OrFilterEvaluator(filterItem, values);
			}
			return new BasicFilterEvaluator(filterItem);
		}

		private abstract class FilterEvaluator {
			public FilterEvaluator(FilterItem filterItem) {
				Filter = filterItem;
			}

			public abstract bool EvaluateValue(string valueToEvaluate);

			protected FilterItem Filter { get; private set; }
		}

		private class BasicFilterEvaluator : FilterEvaluator {
			public BasicFilterEvaluator(FilterItem filterItem)
				: base(filterItem) {
			}

			public override bool EvaluateValue(string valueToEvaluate) {
				// Matches when the resource value starts with the whole filter value, ignoring
				// case.
				return valueToEvaluate.StartsWith(Filter.FilterValue, StringComparison.InvariantCultureIgnoreCase);
			}
		}

		private class OrFilterEvaluator : FilterEvaluator {
			readonly HashSet<string> _values = new HashSet<string>();

			public OrFilterEvaluator(FilterItem filterItem, IEnumerable<string> values)
				: base(filterItem) {
				if (values != null) {
					foreach (string item in values) {
						// Entries are trimmed, so "a, b" tests the prefixes "a" and "b".
						string trimmed = item.Trim();
						if (trimmed.Length > 0) {
							_values.Add(trimmed);
						}
					}
				}
			}

			public override bool EvaluateValue(string valueToEvaluate) {
				bool result = false;
				foreach (var testValue in _values) {
					result |= valueToEvaluate.StartsWith(testValue, StringComparison.InvariantCultureIgnoreCase);
					if (result) {
						break;
					}
				}
				return result;
			}
		}

		private IEnumerable<ResourceInfo> FetchResourceData() {
			List<ResourceInfo> resourceInfo = new List<ResourceInfo>();

			// Build up a context for resource evaluation.
			ContentManager.DataModel.Channel channel = new ContentManager.DataModel.Channel();
			channel.Variables = DataHelper.Settings.Variables;
			IEnumerable<ContentManager.DataModel.ResourceDataSource> resources = DataHelper.Settings.Resources;

			BasicContext ctx = new BasicContext(channel, DataHelper);

			List<ContentManager.DataModel.ResourceDataSource> realResources = new List<ContentManager.DataModel.ResourceDataSource>();
			foreach (ContentManager.DataModel.ResourceDataSource resource in resources) {
				// Find the XPath in the metadata for the resource; it's the retriever that has the columns we want!
				string varName;
				string containsPlayers;
				if (resource.ContainsPlayerMetadata(out varName, out containsPlayers)) {
					// Each player-metadata resource is cloned and its XPath replaced, so the
					// shared settings are not altered.
					var newItem = (ContentManager.DataModel.ResourceDataSource)((ContentManager.DataModel.BaseLevel)resource).Clone();
					((ContentManager.DataModel.XmlDataFormat)newItem.DataFormat).XPath = containsPlayers;
					realResources.Add(newItem);
					// resourceInfo is filled in the same order as realResources; retrieved data is
					// later matched back to it by position.
					resourceInfo.Add(new ResourceInfo(varName));
				}
			}
			if (realResources.Any()) {
				ctx.Channel.Resources = realResources;

				// Execute the expression with a resource retriever.
				using (var resourceRetriever = new ZalvaTro.Download.ResourceVariableRetriever(ctx, Signage.Settings.DownloadService)) {
                    IEnumerable<IEnumerable<ContentManager.DataModel.Event>> allResourceData = resourceRetriever.Retrieve();
					if (allResourceData != null) {
						int index = 0;
						foreach (var resourceData in allResourceData) {
							// Assumes the retriever yields one data set per resource, in resource
							// order.
							resourceInfo[index++].RetrievedData = resourceData;
						}
					} else {
						// A null result from the retriever discards every resource, so the search
						// then finds no matches.
						resourceInfo.Clear();
					}
				}
			}

			return resourceInfo;
		}

		private void FindAsync() {
			try {
				StatusText = "Finding matching data in resources.";
                Dictionary<string, ISet<string>> matchingPlayersForVariables = FindMatchingItemsInResources();

				StatusText = "Finding matching players/channels.";
				IEnumerable<ContentManager.DataModel.Channel> channelsAndMachines =
					DataHelper.FindChannelsAndMachinesForVariableValues(matchingPlayersForVariables);
				foreach (ContentManager.DataModel.Channel channel in channelsAndMachines) {
					CheckAccessAndCreateSearchResult(channel);
				}

				StatusText = String.Empty;
			} catch (Exception ex) {
				Logging.Logger.Error("Unexpected exception in FindAsync.", ex);
			}
		}

        private Dictionary<string, ISet<string>> FindMatchingItemsInResources() {
            IEnumerable<ResourceInfo> resourceData = FetchResourceData();

            var filterValues = new Dictionary<string, FilterEvaluator>();
            foreach (FilterItem filterItem in VariablesFilterCriteriaViewModel.FilterItems) {
                filterValues[filterItem.FilterName] = CreateFilterEvaluator(filterItem);
            }
            // Use a dictionary as holding place instead of straight to the ViewModel for performance reasons, as it will likely be faster
            // than marshalling back to the UI thread for every iteration.
            var matchingPlayersForVariables = new Dictionary<string, ISet<string>>();
            foreach (var resourceItem in resourceData) {
                if (resourceItem.RetrievedData != null) {
                    var variableName = resourceItem.VariableName;
                    string playerMetadataName = null;
                    var playersToFilterOut = new HashSet<string>();
                    var playersToDisplay = new HashSet<string>();
                    foreach (var currentPlayerInfo in resourceItem.RetrievedData) {
                        // Searching for events for this variable, where there are exactly 3 columns: 1 for the player name, 1 for the key and 1 for the value.
                        if (currentPlayerInfo.HasFieldName(KeyFieldName) &&
                            currentPlayerInfo.HasFieldName(ValueFieldName) &&
                            currentPlayerInfo.FieldNames.Count == 3) {
                            // The player column name is taken from the first qualifying row and
                            // reused for the rest of this resource.
                            if (String.IsNullOrWhiteSpace(playerMetadataName)) {
                                // The first column that is not the filtered column should be the player name column (it's generally the first one, but don't lock it to that necessarily).
                                playerMetadataName = currentPlayerInfo.FieldNames
                                    .Where(x => !KeyFieldName.Equals(x, StringComparison.InvariantCultureIgnoreCase) &&
                                           !ValueFieldName.Equals(x, StringComparison.InvariantCultureIgnoreCase))
                                    .SingleOrDefault();
                            }

                            var playerMetadataValue = currentPlayerInfo.Value(playerMetadataName);

                            // One failing filter excludes a player for the whole resource, even if
                            // other rows for it matched, which gives AND semantics across filters.
                            if (!playersToFilterOut.Contains(playerMetadataValue)) {
	                            string filterName = currentPlayerInfo.Value(KeyFieldName);
	                            string value = currentPlayerInfo.Value(ValueFieldName);
	                            // Keys that have no filter are ignored and do not affect the
	                            // player.
	                            if (filterValues.ContainsKey(filterName)) {
	                                if (filterValues[filterName].EvaluateValue(value)) {
	                                    playersToDisplay.Add(playerMetadataValue);
	                                } else {
	                                    playersToFilterOut.Add(playerMetadataValue);
	                                    playersToDisplay.Remove(playerMetadataValue);
	                                }
	                            }
                            }
                        }
                    }

                    // A variable gets an entry only when at least one player matched, so variables
                    // with no matches are absent from the result.
                    if (!matchingPlayersForVariables.ContainsKey(variableName) && playersToDisplay.Any()) {
                        matchingPlayersForVariables[variableName] = new HashSet<string>();
                    }

                    foreach (var playerName in playersToDisplay) {
                        matchingPlayersForVariables[variableName].Add(playerName);
                    }
                }
            }
            return matchingPlayersForVariables;
        }
		class ResourceInfo {
			public ResourceInfo(string variableName) {
				VariableName = variableName;
			}

			public IEnumerable<ContentManager.DataModel.Event> RetrievedData { get; set; }
			public string VariableName { get; private set; }
		}
	}
}
