/*
 * Represents a format template placed in a schedule. Its children are scheduled regions, and the
 * template content is resolved by id through FindTemplate. When a region array is deserialized
 * from XML, each region is added as child content. Its parent can only be a playlist, and a
 * channel given as parent is replaced by that channel's playlist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZalvaTro.Contracts.Contents;

namespace ContentManager.DataModel
{
    [Serializable]
    public class ScheduledFormatTemplate : ScheduledContent, IScheduledTemplate
    {
        public virtual FormatTemplate Template => Content as FormatTemplate;

        protected override void AssignContentFromId(IEntityLookupHelper data, Guid contentId)
        {
            Content = data.FindTemplate(contentId);
        }

        [XmlArray("Regions")]
        public virtual ScheduledFormatTemplateRegion[] SerializableRegions
        {
            get => null;
            // Each deserialized region is added through AddContent rather than stored as an array.
            set
            {
                foreach (var region in value)
                {
                    AddContent(region);
                }
            }
        }

        [XmlIgnore]
        public override ILevel Parent
        {
            get => base.Parent;
            set
            {
                // A Channel is swapped for its Playlist and a Playlist is kept as it is. Any other
                // value, null included, is ignored and the current parent stays.
                if (value is Channel c)
                {
                    base.Parent = c.Playlist;
                }
                else if (value is Playlist)
                {
                    base.Parent = value;
                }
            }
        }

        /// <summary>
        /// True only when at least one region has scheduled content of its own. A template with
        /// only empty regions counts as empty.
        /// </summary>
        public override bool HasContent => ScheduledContents.Any(x => x.ScheduledContents.Any());

        /// <summary>
        /// Each child is cast, so every child must be a ScheduledFormatTemplateRegion.
        /// </summary>
        IEnumerable<IScheduledRegion> IScheduledTemplate.ScheduledRegions => ScheduledContents.Select(x => (ScheduledFormatTemplateRegion)x);
    }
}
