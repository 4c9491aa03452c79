using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.ManagerContracts.Plugins;

namespace ContentManager.UI.Plugins
{
    /// <summary>
    /// Asks the active network tree plugins for the context menu commands of one wrapped tree item.
    /// Each command comes paired with its plugin and the wrapper, so a menu click can hand the
    /// command back to the plugin that offered it.
    /// </summary>
    internal class PluginUiHelper
    {
        private readonly NetworkTreePluginManager _pluginManager;

        public PluginUiHelper(NetworkTreePluginManager pluginManager)
        {
            _pluginManager = pluginManager;
        }

        public IEnumerable<INetworkTreePlugin> ActivePlugins => _pluginManager.ActivePlugins;

        public List<Tuple<INetworkTreePlugin, PluginCompany, CommandInfo>> CompanyCommandInfos(PluginCompany company)
            => CommandInfos(company, (p, item) => p.QueryCompanyCommands(item));

        public List<Tuple<INetworkTreePlugin, PluginLocation, CommandInfo>> LocationCommandInfos(PluginLocation location)
            => CommandInfos(location, (p, item) => p.QueryLocationCommands(item));

        public List<Tuple<INetworkTreePlugin, PluginScheduledPlayer, CommandInfo>> ScheduledPlayerCommandInfos(PluginScheduledPlayer scheduledPlayer)
            => CommandInfos(scheduledPlayer, (p, item) => p.QueryScheduledPlayerCommands(item));

        public List<Tuple<INetworkTreePlugin, PluginScheduledTemplate, CommandInfo>> ScheduledTemplateCommandInfos(PluginScheduledTemplate scheduledTemplate)
            => CommandInfos(scheduledTemplate, (p, item) => p.QueryScheduledTemplateCommands(item));

        public List<Tuple<INetworkTreePlugin, PluginScheduledRegion, CommandInfo>> ScheduledRegionCommandInfos(PluginScheduledRegion scheduledRegion)
            => CommandInfos(scheduledRegion, (p, item) => p.QueryScheduledRegionCommands(item));

        public List<Tuple<INetworkTreePlugin, PluginScheduledCategory, CommandInfo>> ScheduledCategoryCommandInfos(PluginScheduledCategory scheduledCategory)
            => CommandInfos(scheduledCategory, (p, item) => p.QueryScheduledCategoryCommands(item));

        public List<Tuple<INetworkTreePlugin, PluginScheduledContent, CommandInfo>> ScheduledContentCommandInfos(PluginScheduledContent scheduledContent)
            => CommandInfos(scheduledContent, (p, item) => p.QueryScheduledContentCommands(item));

        /// <summary>
        /// Plugins are asked in the manager's order; a plugin returning null offers no commands.
        /// </summary>
        private List<Tuple<INetworkTreePlugin, T, CommandInfo>> CommandInfos<T>(T item, Func<INetworkTreePlugin, T, IEnumerable<CommandInfo>> query)
            => ActivePlugins
                .SelectMany(p => (query(p, item) ?? Enumerable.Empty<CommandInfo>()).Select(c => Tuple.Create(p, item, c)))
                .ToList();
    }
}
