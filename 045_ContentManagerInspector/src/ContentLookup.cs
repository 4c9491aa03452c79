/*
 * Maps content unique id strings to the names of ScheduledContent items found anywhere under the
 * given playlists. The index is built lazily on the first lookup by a depth-first walk. When ids
 * repeat, the first item found wins. TryGetContent returns the item's name, or the key itself when
 * it is not found.
 */
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ContentManager.Inspector
{
    public class ContentLookup
    {
        private readonly List<ILevel> _rootNodes;
        private Dictionary<string, ScheduledContent> _contentItems;

        public ContentLookup(IEnumerable<Playlist> playlists)
        {
            _rootNodes = new List<ILevel>(playlists);
        }

        private Dictionary<string, ScheduledContent> ContentItems
        {
            get
            {
                // The index is built once and cached, so tree changes after the first lookup are
                // not seen.
                if (_contentItems == null)
                {
                    _contentItems = new Dictionary<string, ScheduledContent>();
                    GetContentItems(_rootNodes);
                }
                return _contentItems;
            }
        }

        /// <summary>
        /// Recurses into the children of every node, ScheduledContent included.
        /// </summary>
        private void GetContentItems(IEnumerable<ILevel> nodes)
        {
            foreach (var node in nodes)
            {
                var contentItem = node as ScheduledContent;
                if (contentItem != null)
                {
                    var key = contentItem.ContentUniqueId.ToString();
                    if (!_contentItems.ContainsKey(key))
                    {
                        _contentItems.Add(key, contentItem);
                    }
                }
                GetContentItems(node.Nodes);
            }
        }

        public string TryGetContent(string key)
        {
            if (ContentItems.ContainsKey(key))
            {
                return ContentItems[key].Name;
            }
            return key;
        }
    }
}
