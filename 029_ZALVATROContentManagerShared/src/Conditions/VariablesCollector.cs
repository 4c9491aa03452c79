/*
 * Gathers the names of variables that content conditions can refer to, for a content item, a
 * scheduled content or the database settings. Each entry point builds a player context from the
 * variables inherited through the level hierarchy and fetches cloud label definitions. It then
 * passes resources and variable dictionaries through a common routine that checks each name. Plain
 * names go into a result set, names that begin with an underscore go with their values into
 * ValueDefinitions, and resource labels become "Label.Count" names in a second set.
 * ValueDefinitions belongs to the instance and is never cleared here, so values build up across
 * calls.
 */
using ContentManager.DataModel;
using static Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ZalvaTro.Download.Context;
using ZalvaTro.Download;
using ZalvaTro.Download.LiveData;
using ZALVATRO.CloudClient;
using ZALVATRO.CloudClient.ContentLibrary;

namespace ZALVATRO.ContentManagerShared.Conditions
{
    /// <summary>
    /// Class for collecting variables from different data sources.
    /// </summary>
    /// <seealso cref="IVariablesCollector"/>
    public class VariablesCollector : IVariablesCollector
    {
        /// <summary>
        /// Construct instance.
        /// </summary>
        /// <param name="dataHelper">Object capable of loading data for levels.</param>
        /// <param name="liveDataRetrieverFactory">Object capable of creating ILiveDataRetriever objects.</param>
        /// <param name="cloudSettings">Settings for fetching label definitions from cloud.</param>
        public VariablesCollector(IDataLookupHelper dataHelper, ILiveDataRetrieverFactory liveDataRetrieverFactory, CloudLabelRetrievalSettings cloudSettings)
        {
            // DataHelper supplies the database settings and the lookups used to build every player
            // context below.
            DataHelper = dataHelper;
            LiveDataRetrieverFactory = liveDataRetrieverFactory;
            this.CloudSettings = cloudSettings;
        }

        /// <summary>
        /// Handed to each ResourceVariableRetriever so it can read data that resources expose.
        /// </summary>
        private ILiveDataRetrieverFactory LiveDataRetrieverFactory { get; }

        /// <summary>
        /// May be null, in which case FetchCloudLabels returns an empty label dictionary and makes
        /// no cloud call.
        /// </summary>
        private CloudLabelRetrievalSettings CloudSettings { get; }

        #region IVariablesCollector Members

        /// <summary>
        /// Filled by AddVariable with names that begin with an underscore, mapped to their values.
        /// A later write to the same key replaces the earlier value.
        /// </summary>
        public IDictionary<string, string> ValueDefinitions { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Find variables used in (inherited by) any of the supported
        /// data sources.
        /// </summary>
        /// <param name="item">
        /// One of the supported data sources:
        /// - ScheduledContent
        /// - Content
        /// - DatabaseSettings
        /// </param>
        /// <returns>The list covering all variables across item, parents and all
        /// available resources that affects the item.</returns>
        /// <exception cref="ArgumentNullException">If item is null.</exception>
        /// <exception cref="NotSupportedException">If the item type is not supported.</exception>
        public async Task<FindVariablesResult> FindVariables(ExternallyReferencedLevel item)
        {
            // A null item is rejected before any type test, so the helpers below never receive
            // null from this path.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            // The type tests run in this order, and the first match decides which collector runs.
            if (item is ScheduledContent)
            {
                return await FindVariablesForScheduledContent((ScheduledContent)item);
            }
            if (item is Content)
            {
                return await FindVariablesForContent((Content)item, null);
            }
            if (item is DatabaseSettings)
            {
                return await FindVariablesForDatabaseSettings((DatabaseSettings)item);
            }

            // Reached for any other level type, with its name and runtime type in the message.
            throw new NotSupportedException(string.Format("Item \"{0}\" of type \"{1}\" does not support conditions.", item.Name, item.GetType()));
        }

        public async Task<FindVariablesResult> FindVariablesForContent(Content item, IDictionary<string, string> entityVariables)
        {
            // Values written to context.Channel.Variables below are the ones FetchResources later
            // sees when it clones the channel.
            var context = PlayerContext.FromEntity(item, DataHelper);
            // Event.Comparer sets how keys are matched, so two names that it treats as equal share
            // one entry.
            var variables = new Dictionary<string, Tuple<ILevel, string>>(Event.Comparer);

            if (entityVariables != null && entityVariables.Any())
            {
                // There are scenarios where we need to get the variables from the editor
                // we will use these entity variables as overrides and then merge them with the global variables
                foreach (var x in entityVariables)
                {
                    // Editor values are written into the channel before the hierarchy values, and
                    // the skip in the loop below keeps them from being overwritten.
                    context.Channel.Variables[x.Key] = x.Value;
                }

                // With editor overrides present, only ancestor variables are collected, and the
                // editor values stand in for the item's own variables.
                item.CollectAncestorVariables(variables, DataHelper.Settings);
            }
            else
            {
                item.CollectAllVariables(variables, DataHelper.Settings);
            }

            // Update the channel of the context with the variables currently in session
            foreach (var kvp in variables)
            {
                // Collected hierarchy values are written after the entity variables, but a shared
                // key keeps the entity value in the channel.
                if (entityVariables != null && entityVariables.Keys.Contains(kvp.Key, Event.Comparer))
                {
                    continue;
                }

                // For example, editor {City: Oslo} with collected {City: Bergen, Lang: en} leaves
                // the channel with City=Oslo and Lang=en.
                context.Channel.Variables[kvp.Key] = kvp.Value.Item2;
            }

            ISet<string> variables2 = new HashSet<string>();
            ISet<string> setCountVariables = new HashSet<string>();

            var getCloudFallbackLabels = await FetchCloudLabels();

            // Resources come from the database settings, and the variable names come from the
            // merged channel dictionary, not from the item alone.
            FetchResourcesAndVariablesFromEntity(variables2, setCountVariables, context, DataHelper.Settings.Resources, context.Channel.Variables, item);

            return new FindVariablesResult(variables2, setCountVariables, getCloudFallbackLabels);
        }

        private async Task<FindVariablesResult> FindVariablesForScheduledContent(ScheduledContent schItem)
        {
            // Channel variables are special as they cannot be overriden at
            // other (Schedulable) levels.
            ISet<string> variables = new HashSet<string>(schItem.Variables.Keys);
            // This set receives the "Label.Count" names that resources produce. The variables set
            // above starts with the item's own keys, taken unchecked.
            ISet<string> setCountVariables = new HashSet<string>();
            var playlist = schItem.FindParentPlaylist();
            // The channel is set only when the playlist sits directly under a Channel. Otherwise
            // the location supplies the inherited variables.
            var channel = playlist.Parent is Channel ? (Channel)playlist.Parent : null;
            var location = playlist.FindFirstAncestor<Location>();
            var variables2 = new Dictionary<string, Tuple<ILevel, string>>(Event.Comparer);
            // The Machine acts as a bare holder of variables, so the new context sees the
            // collected values as its channel variables.
            var channelVariables = new Machine();

            if (channel != null)
            {
                channel.CollectAllVariables(variables2, DataHelper.Settings);
            }
            else
            {
                location.CollectAllVariables(variables2, DataHelper.Settings);
            }

            // Update the channel with the variables currently in session
            foreach (var kvp in variables2)
            {
                // The last value collected for a key wins, as the dictionary indexer overwrites.
                channelVariables.Variables[kvp.Key] = kvp.Value.Item2;
            }

            // Aggregate context (playlist/channel/frames/resources etc.)
            var playerContext = new PlayerContext(new BasicContext(channelVariables, DataHelper));
            // Pushing from the nearest location up to the root means the root is popped first.
            var parentLocations = new Stack<Location>();

            // RESOURCES & VARIABLES
            // First: Resources & variables from parent locations -> parent locations root is inserted first
            while (location != null)
            {
                parentLocations.Push(location);
                location = location.ParentLocation;
            }

            var getCloudFallbackLabels = await FetchCloudLabels();

            // Second: Resources & variables from the database settings
            FetchResourcesAndVariablesFromEntity(variables, setCountVariables, playerContext, DataHelper.Settings.Resources, DataHelper.Settings.Variables, schItem);

            // The order is database settings, then locations from root to nearest, then channel,
            // then scheduled contents. Because the sets ignore order, it matters only for
            // ValueDefinitions, where the more specific level wins. For example, settings "_x"=1
            // and channel "_x"=2 leave "_x"=2.
            while (parentLocations.Count > 0)
            {
                location = parentLocations.Pop();
                Logger.DebugFormat("Fetched resources and variables for {0}", location);
                FetchResourcesAndVariablesFromEntity(variables, setCountVariables, playerContext, location.Resources, location.Variables, schItem);
            }

            // Fetch channel resources and variables
            if (channel != null)
            {
                Logger.DebugFormat("Fetched resources and variables for {0}", channel);
                FetchResourcesAndVariablesFromEntity(variables, setCountVariables, playerContext, channel.Resources, channel.Variables, schItem);
            }

            // VARIABLES
            // Fetch the variables from parent scheduled contents
            var parentSchContents = new Stack<ScheduledContent>();
            // schItem is pushed first so it is popped last and its underscore values override
            // those of its parents.
            parentSchContents.Push(schItem);

            var parent = schItem.Parent as ScheduledContent;

            while (parent != null)
            {
                parentSchContents.Push(parent);
                parent = parent.Parent as ScheduledContent;
            }

            while (parentSchContents.Count > 0)
            {
                var inheritsVariablesFrom = parentSchContents.Pop();
                AddVariables(variables, inheritsVariablesFrom.Variables);
            }

            return new FindVariablesResult(variables, setCountVariables, getCloudFallbackLabels);
        }

        private async Task<FindVariablesResult> FindVariablesForDatabaseSettings(DatabaseSettings settings)
        {
            ISet<string> variables = new HashSet<string>();
            ISet<string> setCountVariables = new HashSet<string>();
            // Stays null when settings is null, so the result then carries no label result at all.
            FetchCloudLabelsResult getCloudFallbackLabels = null;

            if (settings != null)
            {
                // Channel variables are special as they cannot be
                // overriden at other (Schedulable) levels.
                var channel = new Channel()
                {
                    Variables = settings.Variables,
                };
                // Wrapping settings.Variables in a temporary Channel lets the context treat them
                // as channel variables.
                var context = new BasicContext(channel, DataHelper);

                getCloudFallbackLabels = await FetchCloudLabels();

                FetchResourcesAndVariablesFromEntity(variables, setCountVariables, context, settings.Resources, context.Channel.Variables, settings);
            }

            return new FindVariablesResult(variables, setCountVariables, getCloudFallbackLabels);
        }

        #endregion IVariablesCollector Members

        /// <summary>
        /// Resources are read before the entity's own variables, so an entity value replaces a
        /// resource value for the same underscore key.
        /// </summary>
        private void FetchResourcesAndVariablesFromEntity(ISet<string> variables, ISet<string> setCountVariables, IPlayerContext playerContext, IEnumerable<ResourceDataSource> entityResources, IDictionary<string, string> entityVariables, ExternallyReferencedLevel item)
        {
            FetchResources(entityResources, variables, setCountVariables, playerContext, item);
            AddVariables(variables, entityVariables);
        }

        /// <summary>
        /// Pattern that must match the variable name.
        /// </summary>
        private static readonly string VariableNameExp = @"^[\w.]+$";

        /// <summary>
        /// The name must be one or more word characters or dots. "Restaurant.Type" and "_Limit"
        /// pass, while "my-var", "a b" and the empty string fail.
        /// </summary>
        private static readonly Regex VariableNameMatcher = new Regex(VariableNameExp, RegexOptions.Compiled);

        /// <summary>
        /// Returns an empty dictionary unless the settings mark a cloud database and CloudSettings
        /// is present. In that case a cached dictionary is used, and only a missing one triggers a
        /// cloud request.
        /// </summary>
        private async Task<FetchCloudLabelsResult> FetchCloudLabels()
        {
            IDictionary<string, IEnumerable<string>> labels = new Dictionary<string, IEnumerable<string>>();
            Exception fetchLabelsError = null;

            // Null settings count as a non-cloud database.
            bool useZalvatroCloudLabelFallback = DataHelper.Settings?.IsZalvatroCloudDatabase ?? false;
            if (useZalvatroCloudLabelFallback && CloudSettings != null)
            {
                var cache = CloudSettings.LabelCache;
                // A null cache leaves labels null, which forces the cloud request below.
                labels = cache?.GetCloudLabels();

                if (labels == null && useZalvatroCloudLabelFallback)
                {
                    var cloudClient = CloudClientFactory.CreateLabelsClient(CloudSettings.BaseUrl, CloudSettings.TokenContainer, CloudSettings.CompanyId);
                    try
                    {
                        labels = await cloudClient.GetLabelDefinitions(false, System.Threading.CancellationToken.None);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error when fetching label definitions from ZALVATRO Cloud.", ex);
                        // After a failure, labels stays null and the exception travels with the
                        // result instead of being thrown.
                        fetchLabelsError = ex;
                    }

                    // Only a successful fetch is written back, so a failed one leaves the cache
                    // unchanged.
                    if (fetchLabelsError == null)
                    {
                        cache?.UpdateCloudLabels(labels);
                    }
                }
            }

            return new FetchCloudLabelsResult(labels, fetchLabelsError);
        }

        /// <summary>
        /// entityVariables must not be null, because its keys are enumerated directly.
        /// </summary>
        private void AddVariables(ISet<string> variables, IDictionary<string, string> entityVariables)
        {
            foreach (var item in entityVariables.Keys)
            {
                AddVariable(variables, item, entityVariables[item]);
            }
        }

        /// <summary>
        /// Checks only the name. Unlike AddVariable, there is no underscore routing, so "_X.Count"
        /// still lands in the set.
        /// </summary>
        private void AddSetCountVariable(ISet<string> variables, string key)
        {
            bool legalName = VariableNameMatcher.Match(key).Success;
            if (legalName)
            {
                variables.Add(key);
            }
            else
            {
                Logger.Warn("Variable \"" + key + "\" contains illegal characters in its name and will not be considered for content conditions.");
            }
        }

        private void AddVariable(ISet<string> variables, string key, string varValue)
        {
            bool legalName = VariableNameMatcher.Match(key).Success;
            if (legalName)
            {
                // For example, "_Threshold"="5" goes into ValueDefinitions, while "Lang" is only
                // added to the set.
                if (key.StartsWith("_"))
                {
                    ValueDefinitions[key] = varValue;
                }
                else
                {
                    variables.Add(key);
                }
            }
            else
            {
                Logger.Warn("Variable \"" + key + "\" contains illegal characters in its name and will not be considered for content conditions.");
            }
        }

        private void FetchResources(IEnumerable<ResourceDataSource> resources, ISet<string> variables, ISet<string> setCountVariables, IPlayerContext playerContext, ExternallyReferencedLevel item)
        {
            // Working on a wrapped context with a cloned channel and cloned resources keeps the
            // retrievers from changing the caller's objects.
            var context = new PlayerContext(playerContext);

            // Create clones as it is not predefined that they will not be altered.
            context.Channel = (Channel)context.Channel.Clone();
            var clonedResources = resources.Select(x => (ResourceDataSource)x.Clone()).ToList();
            context.Channel.Resources = clonedResources;

            var scheduledContent = item as ScheduledContent;

            // RESOURCE VARIABLES
            foreach (var resource in resources)
            {
                // Try to fetch variables from the resource and add them to the variable list
                using (ResourceVariableRetriever variableRetriever = new ResourceVariableRetriever(ResourceFetcherContext(context, scheduledContent), this.LiveDataRetrieverFactory))
                {
                    // A null result means the retriever returned nothing, and the resource adds no
                    // variables.
                    var linesFromSource = variableRetriever.Retrieve();
                    if (linesFromSource != null)
                    {
                        foreach (var variableBlock in linesFromSource)
                        {
                            foreach (var variable in variableBlock)
                            {
                                // Only rows with a Key field count. Their Value field becomes the
                                // stored value for underscore names.
                                if (variable.HasFieldName("Key"))
                                {
                                    var key = variable.Value("Key");
                                    var varValue = variable.Value("Value");
                                    AddVariable(variables, key, varValue);
                                }
                            }
                        }
                    }
                }

                // A resource labelled "Menu" that holds no variable values adds "Menu.Count". A
                // label with a space, such as "My Menu", fails the name check and only logs a
                // warning.
                if (!resource.ContainsVariableValues && !string.IsNullOrWhiteSpace(resource.Label))
                {
                    string key = resource.Label + ".Count";
                    AddSetCountVariable(setCountVariables, key);
                }
            }

            // RESOURCES IN SIGNAPP MANIFEST
            var schSignApp = item as ContentManager.DataModel.Apps.ScheduledSignApp;
            if (schSignApp != null)
            {
                // Only for a scheduled sign app are the manifest's resources also turned into
                // count names.
                var resourcesInManifest = schSignApp.App.Manifest.Resources;
                if (resourcesInManifest != null)
                {
                    foreach (ResourceDataSource resource in resourcesInManifest)
                    {
                        if (!resource.ContainsVariableValues && !string.IsNullOrWhiteSpace(resource.Label))
                        {
                            string key = resource.Label + ".Count";
                            // This path uses AddVariable, so a label that begins with an
                            // underscore goes into ValueDefinitions with an empty value instead of
                            // into setCountVariables.
                            AddVariable(setCountVariables, key, string.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a null context. Called from FetchResources it always gets a fresh
        /// PlayerContext, so that branch is not taken there.
        /// </summary>
        private IPlayerContext ResourceFetcherContext(IPlayerContext playerContext, ScheduledContent schItem)
        {
            if(playerContext == null)
            {
                return null;
            }

            // schItem is null when the item is not a scheduled content. The as cast gives null for
            // a context that is not a PlayerContext.
            return new ScheduledContentContext(playerContext as PlayerContext, schItem);
        }

        /// <summary>
        /// Set once in the constructor and used by every collector for settings and context
        /// creation.
        /// </summary>
        private IDataLookupHelper DataHelper { get; }
    }
}
