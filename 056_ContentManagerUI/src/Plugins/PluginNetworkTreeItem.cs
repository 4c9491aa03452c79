/*
 * Base for the plug-in tree wrappers: it holds the wrapped data-model level, refuses null, and
 * reads UniqueId from that level on each call.
 */
using ZalvaTro.ManagerContracts.Contents;
using ContentManager.DataModel;
using System;

namespace ContentManager.UI.Plugins
{
    internal class PluginNetworkTreeItem : INetworkTreeItem
    {
        private readonly ExternallyReferencedLevel _level;

        public PluginNetworkTreeItem(ExternallyReferencedLevel level)
        {
            if (level == null)
            {
                throw new ArgumentNullException("level");
            }
            _level = level;
        }

        public Guid UniqueId
        {
            get { return _level.UniqueId; }
        }
    }
}
