/*
 * Wraps a content object with a fresh unique id and a private copy of optional key/value table
 * data. It exposes the content's runtime type name, name and id for display.
 */
using DataModel = ContentManager.DataModel;
using System;
using System.Collections.Generic;

namespace ContentManager.UI.ViewModels.Apps
{
    public class ContentFeedItem
    {
        private readonly DataModel.Content _content;

        public ContentFeedItem(DataModel.Content c)
            : this(c, null)
        { }

        public ContentFeedItem(DataModel.Content c, IEnumerable<KeyValuePair<string, string>> tableData)
        {
            // A null content throws here, so the getters below can use _content without checks.
            _content = c ?? throw new ArgumentNullException(nameof(c));
            // New for each instance, so two items wrapping the same content have different
            // UniqueId values but share ContentUniqueId.
            UniqueId = Guid.NewGuid();
            // Copied into a new list, so later changes to the caller's sequence do not show up
            // here. Null becomes an empty list.
            TableData = (tableData == null)
                        ? new List<KeyValuePair<string, string>>()
                        : new List<KeyValuePair<string, string>>(tableData);
        }

        public Guid UniqueId { get; }

        public string ContentTypeName
        {
            get
            {
                // Gives the runtime type's short name, for example a subclass name rather than
                // Content.
                return _content.GetType().Name;
            }
        }

        public string DisplayName
        {
            get
            {
                return _content.Name;
            }
        }

        public Guid ContentUniqueId
        {
            get
            {
                return _content.UniqueId;
            }
        }

        public IEnumerable<KeyValuePair<string, string>> TableData { get; }
    }
}
