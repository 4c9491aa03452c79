/*
 * Wraps a data-model content item for plug-ins, exposing only the item's own ToString text; the
 * constructor does no null check.
 */
using ZalvaTro.Contracts.Contents;
using ZalvaTro.ManagerContracts.Contents;
using ContentManager.DataModel;

namespace ContentManager.UI.Plugins
{
    internal class PluginContent : IContent
    {
        private readonly Content _content;

        public PluginContent(Content content)
        {
            _content = content;
        }

        public override string ToString()
        {
            return _content.ToString();
        }
    }
}
