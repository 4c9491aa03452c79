using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.UI.ViewModels.ConditionsFilter;
using ContentManager.UI.ViewModels.Conditions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

namespace ContentManager.UI.Search
{
    /// <summary>
    /// A view model for the find from conditions dialog.
    /// </summary>
    public class FindFromConditionsViewModel : FindViewModel
    {
        private ConditionsFilterViewModel _conditionsFilterViewModel;

        /// <summary>
        /// Constructs a new instance of this view model.
        /// </summary>
        /// <param name="dataHelper"></param>
        /// <param name="conditionsHelperFactory"></param>
        public FindFromConditionsViewModel( ContentManager.DataModel.IDataLookupHelper dataHelper, ContentManager.UI.ViewModels.Conditions.IConditionsHelperFactory conditionsHelperFactory)
            : base(dataHelper) {
            // Limits the condition filter to player targets.
            this._conditionsFilterViewModel = new ConditionsFilterViewModel(conditionsHelperFactory, new[]{SearchTarget.Player}, false);
        }

        /// <summary>
        /// Gets the <see cref="ConditionsHelperBase"/> used within this view
        /// model when manipulating the conditions.
        /// </summary>
        public ConditionsHelperBase ConditionsHelper {
            get { return this._conditionsFilterViewModel.ConditionsFilterHelper; }
        }

        /// <summary>
        /// Gets the <see cref="IMenuActionItem"/> used by this view model when changing a particular expression object's properties.
        /// </summary>
        public IMenuActionItem ChangeMenuActionItem {
            get { return this._conditionsFilterViewModel.ChangeMenuActionItem; }
        }

        public ConditionsCollection ConditionsToFilterBy {
            get {
                return this._conditionsFilterViewModel.ConditionsToSearchBy;
            }
        }

        /// <summary>
        /// Gets the <see cref="IMenuActionItem"/> used by this view model when deleting a particular expression object.
        /// </summary>
        public IMenuActionItem DeleteMenuActionItem {
            get { return this._conditionsFilterViewModel.DeleteMenuActionItem;  }
        }

        /// <summary>
        /// Invokes the expression search to occur.
        /// </summary>
        protected override void Find() {
            System.Threading.Tasks.Task.Factory.StartNew(() => FindAsync());
        }

        /// <summary>
        /// Determines if the expression search can occur based on the present conditions.
        /// </summary>
        /// <returns><c>true</c> if one or more <see cref="ConditionDataRow"/> is defined, otherwise <c>false</c>.</returns>
        protected override bool CanFind() {
            // Counts every condition, including disabled or incomplete ones that FindAsync skips
            // later.
            return this._conditionsFilterViewModel.ConditionsToSearchBy.Any();
        }

        private void FindAsync() {
            try {
                int resourcesCount = 0;
                StatusText = "Finding matching data in resources.";
                HashSet<string> matchingPlayerNames = new HashSet<string>();

                // In theory, the channel is only used in the context for variable definitions... so just utilize all found channels during the processing.
                IEnumerable<ZALVATRO.ContentManagerShared.Conditions.VariableDefinition> resources = ZALVATRO.ContentManagerShared.Conditions.ResourcesAndVariablesHelper.FetchResourcesForDatabaseSettings(DataHelper, Signage.Settings.DownloadService);
                // Disabled conditions and those without a key or value are dropped; with none
                // left, All() is true and every OK player with state info matches.
                var validConditions = this.ConditionsToFilterBy.Where(c => c.Enabled == true && !c.ConditionKey.IsEmpty &&
                                               c.ConditionValue != null).ToArray();
                using (PlayerStateRetriever playerRetriever = new PlayerStateRetriever(this.DataHelper, Signage.Settings.DownloadService)) {
                    foreach (var scalarValue in resources.Select(x => x.Name)) {
                        // resources.Count() enumerates the sequence again on every iteration.
                        StatusText = $"Processing state from player '{scalarValue}' ({++resourcesCount} of {resources.Count()}).";
                        // A failure on one resource is logged and the loop goes on with the next.
                        try {
                            var query = ZalvaTro.Download.Query.ScalarValueQuery.BuildScalarValueQuery(scalarValue, new System.Collections.Specialized.NameValueCollection(0), false);
                            var playerStates = playerRetriever.Retrieve(query);

                            // Only players whose state has the Ok flag are considered.
                            foreach (var playerState in
                                playerStates.Where(p => (p.State & ZALVATRO.PlayerManagerConnector.RDAProtocol.State.Ok) ==
                                                        ZALVATRO.PlayerManagerConnector.RDAProtocol.State.Ok)) {
                                // Players whose display name just repeats their address or
                                // hostname are skipped.
                                var nameMatchesSystemFields = playerState.DisplayName.Equals(playerState.Address, StringComparison.InvariantCultureIgnoreCase) ||
                                                              playerState.DisplayName.Equals(playerState.Hostname, StringComparison.InvariantCultureIgnoreCase);

                                if (playerState.StateInfo != null && !nameMatchesSystemFields) {
                                    var values = ContentManager.UI.Controls.Conditions.StandardScalarValueImplementation.ParseUriQuery(playerState.StateInfo);

                                    // Every valid condition must match some key/value pair; text
                                    // conditions also accept a case-insensitive substring, so
                                    // "lob" matches "Lobby".
                                    if (validConditions.All(c => values.Any(v =>
                                            String.Equals(c.ConditionKey, v.Item1, StringComparison.InvariantCultureIgnoreCase) &&
                                            (String.Equals(c.ConditionValue, v.Item2, StringComparison.InvariantCultureIgnoreCase) ||
                                             (c.Type == FieldType.Text && !String.IsNullOrWhiteSpace(c.ConditionValue) && v.Item2.ToLowerInvariant().Contains(c.ConditionValue.ToLowerInvariant()))))))
                                        matchingPlayerNames.Add(playerState.DisplayName);
                                }
                            }
                        } catch (Exception ex) {
                            Logging.Logger.Error($"Unexpected error while processing resource '{scalarValue}'.", ex);
                        }
                    }
                }

                StatusText = "Finding matching channels.";
                // The supplied players will be evaluated without regard to which channel(s) the supplied player is a
                // member of.  This to support the conditions associated (just the subset deemed valid) with the player's physical
                // location.  This may result in channels being found that have players in it that differ from the supplied player.
                IEnumerable<ContentManager.DataModel.Channel> channelsAndMachines =
                    this.DataHelper.FindChannelsAndMachinesBySupplementedRecordSet(matchingPlayerNames, includeMachinesWithNoCondition: false);
                foreach (ContentManager.DataModel.Channel channel in channelsAndMachines) {
                    this.CheckAccessAndCreateSearchResult(channel);
                }

                StatusText = String.Empty;
            }
            catch (Exception ex) {
                Logging.Logger.Error($"Unexpected error in {nameof(FindAsync)}.", ex);
            }
        }
    }
}
