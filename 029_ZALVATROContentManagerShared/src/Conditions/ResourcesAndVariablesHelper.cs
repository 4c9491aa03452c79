/*
 * Collects the variable definitions visible at the database-settings level or at a channel from
 * two sources. One source is plain name/value variables; the other is resources whose retrieved
 * events carry Key and Value fields. For a channel, levels are gathered outermost first: settings,
 * then locations from the root down, then the channel itself. ClearValueDefinitions then removes
 * prefixed duplicates. Retrieval runs against a cloned channel that holds cloned resources.
 */
using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using static Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVATRO.ContentManagerShared.Conditions
{
    public static class ResourcesAndVariablesHelper
    {
        #region Public methods

        public static IEnumerable<VariableDefinition> FetchResourcesAndVariablesForDatabaseSettings(IDataLookupHelper dataHelper, ILiveDataRetrieverFactory liveDataRetrieverFactory)
        {
            List<VariableDefinition> variables = new List<VariableDefinition>();
            // Null settings give an empty list. The settings' variables are wrapped in a new
            // Channel so that BasicContext has a channel to work with.
            if (dataHelper.Settings != null)
            {
                BasicContext context = new BasicContext(new Channel { Variables = dataHelper.Settings.Variables }, dataHelper);
                IEnumerable<VariableDefinition> vars = FetchResourcesAndVariablesFromEntity(context, dataHelper.Settings.Resources, context.Channel.Variables, dataHelper.Settings, liveDataRetrieverFactory);
                variables.AddRange(vars);
                ClearValueDefinitions(variables);
            }
            return variables;
        }

        /// <summary>
        /// Returns only the resource-derived values; FetchResources does not sort, so the sort by
        /// location and then name happens here.
        /// </summary>
        public static IEnumerable<VariableDefinition> FetchResourcesForDatabaseSettings(IDataLookupHelper dataHelper, ILiveDataRetrieverFactory liveDataRetrieverFactory)
        {
            List<VariableDefinition> variables = new List<VariableDefinition>();
            if (dataHelper.Settings != null)
            {
                BasicContext context = new BasicContext(new Channel { Variables = dataHelper.Settings.Variables }, dataHelper);
                IEnumerable<VariableDefinition> vars = FetchResources(dataHelper.Settings.Resources, context, dataHelper.Settings, liveDataRetrieverFactory);
                variables.AddRange(vars.OrderBy((x) => x.Location).ThenBy((x) => x.Name));
                ClearValueDefinitions(variables);
            }
            return variables;
        }

        /// <summary>
        /// Requires dataHelper.Settings to be non-null, because it is dereferenced without a check.
        /// </summary>
        public static IEnumerable<VariableDefinition> FetchResourcesAndVariablesForChannel(IDataLookupHelper dataHelper, Channel channel, ILiveDataRetrieverFactory liveDataRetrieverFactory)
        {
            List<VariableDefinition> variables = new List<VariableDefinition>();

            IPlayerContext context = new PlayerContext(new BasicContext(channel, dataHelper));

            // Pushing while walking up the parent chain and popping later reverses the order. A
            // channel in C, where C is under B and B is under A, is processed as A, B, C.
            Stack<Location> stack = new Stack<Location>();
            Location loc = channel.Location;
            while (loc != null)
            {
                stack.Push(loc);
                loc = loc.ParentLocation;
            }

            // Settings come first, so the final list runs from the outermost level to the
            // innermost.
            IEnumerable<VariableDefinition> vars = FetchResourcesAndVariablesFromEntity(context, dataHelper.Settings.Resources, dataHelper.Settings.Variables, dataHelper.Settings, liveDataRetrieverFactory);
            variables.AddRange(vars);
            while (stack.Count > 0)
            {
                loc = stack.Pop();
                Logger.DebugFormat("Fetched resources and variables for {0}", loc);
                vars = FetchResourcesAndVariablesFromEntity(context, loc.Resources, loc.Variables, loc, liveDataRetrieverFactory);
                variables.AddRange(vars);
            }

            Logger.DebugFormat("Fetched resources and variables for {0}", channel);
            vars = FetchResourcesAndVariablesFromEntity(context, channel.Resources, channel.Variables, channel, liveDataRetrieverFactory);
            variables.AddRange(vars);

            ClearValueDefinitions(variables);
            return variables;
        }
        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Resource values are added first, then the entity's plain variables flagged as not from a
        /// resource. Because OrderBy is stable, a resource value stays ahead of a plain variable
        /// with the same location and name.
        /// </summary>
        private static IEnumerable<VariableDefinition> FetchResourcesAndVariablesFromEntity(
            IPlayerContext playerContext,
            IEnumerable<ResourceDataSource> entityResources,
            IDictionary<string, string> entityVariables,
            ExternallyReferencedLevel location,
            ILiveDataRetrieverFactory liveDataRetrieverFactory)
        {
            List<VariableDefinition> variables = new List<VariableDefinition>();
            variables.AddRange(FetchResources(entityResources, playerContext, location, liveDataRetrieverFactory));
            foreach (KeyValuePair<string, string> pair in entityVariables)
            {
                variables.Add(new VariableDefinition(pair.Key, pair.Value, location, false));
            }
            return variables.OrderBy((x) => x.Location).ThenBy((x) => x.Name).ToList();
        }

        /// <summary>
        /// Runs backwards so that RemoveAt does not shift indices still to be visited. The names
        /// set is built before any removal, so "_x" is dropped whenever "x" is present. Likewise
        /// "__x" is dropped when "_x" is present, even if "_x" is itself removed.
        /// </summary>
        private static void ClearValueDefinitions(IList<VariableDefinition> reportItems)
        {
            string valueNameDefinitionPrefix = "_";
            HashSet<string> names = new HashSet<string>(reportItems.Select((x) => x.Name));
            for (int i = reportItems.Count - 1; i >= 0; --i)
            {
                string valueName = reportItems[i].Name;
                if (valueName.StartsWith(valueNameDefinitionPrefix) && (names.Contains(valueName.Substring(valueNameDefinitionPrefix.Length))))
                {
                    reportItems.RemoveAt(i);
                }
            }
        }

        private static IEnumerable<VariableDefinition> FetchResources(
            IEnumerable<ResourceDataSource> resources,
            IPlayerContext playerContext,
            ExternallyReferencedLevel location,
            ILiveDataRetrieverFactory liveDataRetrieverFactory)
        {
            List<VariableDefinition> variables = new List<VariableDefinition>();
            // The channel and its resources are cloned, and the clone's resources are replaced by
            // copies of the given ones, so the retriever sees only this level's resources.
            PlayerContext context = new PlayerContext(playerContext)
            {
                Channel = (Channel)playerContext.Channel.Clone()
            };
            context.Channel.Resources = resources.Select((x) => (ResourceDataSource)x.Clone()).ToList();
            using (ResourceVariableRetriever retriever = new ResourceVariableRetriever(context, liveDataRetrieverFactory))
            {
                // A null table yields no definitions. Events lacking either the Key or the Value
                // field are skipped, and the rest are flagged as coming from a resource.
                IEnumerable<IEnumerable<Event>> table = retriever.Retrieve();
                if (table != null)
                {
                    foreach (IEnumerable<Event> result in table)
                    {
                        foreach (Event res in result)
                        {
                            if (res.HasFieldName(KeyFieldName) && res.HasFieldName(ValueFieldName))
                            {
                                string name = res.Value(KeyFieldName);
                                string value = res.Value(ValueFieldName);
                                variables.Add(new VariableDefinition(name, value, location, true));
                            }
                        }
                    }
                }
            }
            return variables;
        }
        #endregion Private methods
        #region Public fields

        public const string VariableNameDefinitionPrefix = "_";
        /// <summary>
        /// Field names read from each retrieved resource event to form a name/value pair.
        /// </summary>
        public const string KeyFieldName = "Key";
        public const string ValueFieldName = "Value";

        #endregion Public fields

    }
}
