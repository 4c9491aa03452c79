/*
 * Entry point of data repair. It loads the working data into an identity map, then walks the
 * company, the templates and the contents, choosing a strategy for each level by its runtime type.
 * Strategies call back into ExecuteStrategy for their children, and every fix is collected in one
 * RepairStrategySession.
 */
using ContentManager.DataModel;
using System.Collections.Generic;

namespace ContentManager.Services.DataRepair
{
    public static class RepairExecutor
    {
        public static IEnumerable<RepairItem> Execute(WorkingDataSet workingData)
        {
            // The map must hold the whole data set before any strategy runs, because scheduled
            // items are checked against it by content id.
            var entityMap = new IdentityMap();
            entityMap.Load(workingData);

            var session = new RepairStrategySession(entityMap);

            ExecuteStrategy(workingData.Company, session);

            foreach (var t in workingData.Templates)
            {
                ExecuteStrategy(t, session);
            }

            // Templates inside categories are visited in addition to the top-level template list.
            foreach (var tc in workingData.TemplateCategories)
            {
                foreach (var t in tc.DescendantTemplates)
                {
                    ExecuteStrategy(t, session);
                }
            }

            foreach (var c in workingData.Contents)
            {
                ExecuteStrategy(c, session);
            }

            // Returns the session's live list, in the order the repairs were found.
            return session.Repairs;
        }

        /// <summary>
        /// A level with no matching strategy, including null, does nothing.
        /// </summary>
        public static void ExecuteStrategy(ILevel level, RepairStrategySession session)
        {
            var strategy = GetStrategyForLevel(level, session);
            if (strategy != null)
            {
                strategy.Execute();
            }
        }

        /// <summary>
        /// The first matching type wins, so the order of these checks decides the strategy for a
        /// level that is more than one of these types.
        /// </summary>
        private static RepairStrategy GetStrategyForLevel(ILevel level, RepairStrategySession session)
        {
            var location = level as Location;
            if (location != null)
            {
                return new LocationRepairStrategy(location, session);
            }

            var channel = level as Channel;
            if (channel != null)
            {
                return new ChannelRepairStrategy(channel, session);
            }

            var template = level as FormatTemplate;
            if (template != null)
            {
                return new TemplateRepairStrategy(template, session);
            }

            var playlist = level as Playlist;
            if (playlist != null)
            {
                return new PlaylistRepairStrategy(playlist, session);
            }

            var schedContent = level as ScheduledContent;
            if (schedContent != null)
            {
                return new ScheduledContentRepairStrategy(schedContent, session);
            }

            var ListContent = level as EventListContent;
            if (ListContent != null)
            {
                return new EventListContentRepairStrategy(ListContent, session);
            }

            return null;
        }
    }
}
