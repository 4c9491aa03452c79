/*
 * A click behavior that plays something named by a ContentAddress: a template, a region's content,
 * or a region action such as advance, rewind, start or end. InitializeDefault fills the address
 * from the nearest parent template. AdjustReferences remaps the address when the behavior is
 * copied between playlists, and DeleteContent checks whether a removed item is one the address
 * names. Three ToString forms turn the address into text: one resolves names through an
 * IDataLookupHelper, one prints the raw ids, and one resolves names from scheduled items in the
 * playlist tree.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using ContentManager.Util;

using System.Linq;
using static Logging;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Summary description for ClickBehavior;
    /// </summary>
    public class PlayContentClickBehavior : InteractiveClickBehavior
    {
        #region Private Members
        private ContentAddress _address;
        private bool _wantPush;
        #endregion 

        #region CTORs

        public PlayContentClickBehavior()
        {
        }

        #endregion

        /// <summary>
        /// Builds a fresh address that points at the first thing found under the parent template,
        /// walking down as far as it can. Example: a template with no regions gives only
        /// TemplateId. A first region with no content gives RegionId plus IsAdvance. Otherwise
        /// RegionId and ContentId name the first region and its first item. With no parent template
        /// the address stays empty.
        /// </summary>
        public override void InitializeDefault(ScheduledContent schContent)
        {
            ScheduledFormatTemplate parent = null;            
            if(schContent != null)
            {
                parent = schContent.FindParentTemplate();
            }

            _address = new ContentAddress();
            if(parent != null)
            {
                // Assumes the template's first child is a ScheduledFormatTemplateRegion. A child
                // of any other type would throw InvalidCastException at this cast.
                ScheduledFormatTemplateRegion firstRegion = (ScheduledFormatTemplateRegion)parent.ScheduledContents.FirstOrDefault();

                if(firstRegion == null)
                {
                    _address.TemplateId = parent.ContentUniqueId.ToString();
                    return;
                }

                _address.RegionId =firstRegion.ContentUniqueId.ToString();

                ScheduledContent firstScheduledContent = firstRegion.ScheduledContents.FirstOrDefault();

                if(firstScheduledContent == null)
                {
                    _address.IsAdvance = true;
                    return;
                }

                _address.ContentId =firstScheduledContent.ContentUniqueId.ToString();
            }
        }

        /// <summary>
        /// Replaces the address with the adjusted clone from CreateAdjustedAddress. A null result,
        /// which a null starting address also produces, returns false so the behavior is not
        /// copied.
        /// </summary>
        public override bool AdjustReferences(IDataLookupHelper dataHelper, ScheduledContent sourceNode, 
                                              Playlist sourcePlaylist, Playlist targetPlaylist)
        {
            _address = CreateAdjustedAddress(dataHelper, sourcePlaylist, _address);
            return _address != null;
        }


        #region Public Properties

        [ExternalProperty("property_contentAddress")]
        public virtual ContentAddress Address
        {
            get{return _address;}
            set
            {
                ProcessChange(ref _address, value);
            }
        }


        [ExternalProperty("property_playAsChildPlayer")]
        public virtual bool WantPush
        {
            get { return _wantPush; }
            set
            {
                if (_wantPush != value)
                {
                    _wantPush = value;
                }
            }
        }
        #endregion

        #region Base Class Overrides

        /// <summary>
        /// Region and content names take priority over the template. The template form is used only
        /// when one of those two is empty and the template name is neither empty nor the Guid.Empty
        /// string. Example: ("Main", 0, "", "Intro") gives "Play template Main[0]".
        /// </summary>
        private static string DescribeBehavior(string templateName, int templateIndex, 
                                               string regionName, string contentName)
        {
            if (!string.IsNullOrEmpty(regionName) && !string.IsNullOrEmpty(contentName))
            {
                return string.Format("Play content '{0}' in region '{1}'", contentName, regionName);
            }
            if (!string.IsNullOrEmpty(templateName) && !Guid.Empty.ToString().Equals(templateName))
            {
                return string.Format("Play template {0}[{1}]", templateName, templateIndex);
            }
            return "Behavior target invalid";
        }

        private static string DescribeAdvanceRewindBehavior(string regionName, bool isAdvance)
        {
            if (!string.IsNullOrEmpty(regionName))
            {
                string action = isAdvance ? "Advance" : "Rewind";
                return string.Format("{0} content in region '{1}'", action, regionName);
            }
            return "Behavior target invalid";
        }

        private static string DescribeStartEndRegionBehavior(string regionName, bool isStart)
        {
            if (!string.IsNullOrEmpty(regionName))
            {
                string action = isStart ? "Start" : "End";
                return string.Format("{0} region '{1}'", action, regionName);
            }
            return "Behavior target invalid";
        }

        /// <summary>
        /// Checks run in a fixed order: advance or rewind, then start or end region, then template,
        /// then region and content. Names come from dataHelper, and an id that cannot be found
        /// leaves its name empty, which can lead to "Behavior target invalid".
        /// </summary>
        public override string ToString(IDataLookupHelper dataHelper)
        {
            ContentAddress address = Address;
            if (address == null)
            {
                return "Invalid play content behavior -- no target specified";
            }
            string contentName = String.Empty;
            Guid id;
            // TryParse lets a missing or malformed ContentId simply leave the content name empty.
            if (Guid.TryParse(address.ContentId, out id))
            {
                Content content = dataHelper.FindContent(id);
                if (content != null)
                {
                    contentName = content.Name;
                }
            }
            string regionName = String.IsNullOrEmpty(address.RegionId) ? String.Empty : FindRegionName(dataHelper, new Guid(address.RegionId));
            if (address.IsAdvance || address.IsRewind)
            {
                return DescribeAdvanceRewindBehavior(regionName, address.IsAdvance);
            }
            if (address.IsStartRegion || address.IsEndRegion)
            {
                return DescribeStartEndRegionBehavior(regionName, address.IsStartRegion);
            }
            if (!String.IsNullOrEmpty(address.TemplateId) && !Guid.Empty.ToString().Equals(address.TemplateId))
            {
                string templateName = String.Empty;
                FormatTemplate tempate = dataHelper.FindTemplate(new Guid(address.TemplateId));
                if (tempate != null)
                {
                    templateName = tempate.Name;
                }
                // The template index is always passed as 0 here, so a template-only description
                // reads like "Play template Name[0]".
                return DescribeBehavior(templateName, 0, regionName, contentName);
            }
            return DescribeBehavior(null, 0, regionName, contentName);
        }

        /// <summary>
        /// Without a lookup helper, the raw id strings are passed where names are expected, so the
        /// texts show ids. Unlike the helper overload, this form prints the address's own
        /// TemplateIndex.
        /// </summary>
        public override string ToString()
        {
            var address = Address;
            if (address == null)
            {
                return "Invalid play content behavior -- no target specified";
            }
            if (address.IsAdvance || address.IsRewind)
            {
                return DescribeAdvanceRewindBehavior(address.RegionId, address.IsAdvance);
            }
            if (address.IsStartRegion || address.IsEndRegion)
            {
                return DescribeStartEndRegionBehavior(address.RegionId, address.IsStartRegion);
            }
            return DescribeBehavior(address.TemplateId, address.TemplateIndex, address.RegionId, address.ContentId);
        }

        /// <summary>
        /// Resolves names from the scheduled tree instead of a helper, and a null target falls back
        /// to the source item. If the template id matches the source item or RegionId is not null,
        /// the region is looked up among the target's direct children. The content is then looked
        /// up among that region's descendants; otherwise only the template case is described. Any
        /// path that finds no match ends in "Behavior target invalid".
        /// </summary>
        public override string ToString(ScheduledContent sourceScheduledItem, ScheduledContent targetScheduledItem)
        {
            ContentAddress address = Address;

            if ((address != null) && (sourceScheduledItem != null))
            {
                if (targetScheduledItem == null)
                {
                    targetScheduledItem = sourceScheduledItem;
                }
                if ((sourceScheduledItem.UniqueId.ToString() == address.TemplateId) ||
                    (address.RegionId != null))
                {
                    string regionIdString = address.RegionId;
                    foreach (ScheduledContent scheduledContent in targetScheduledItem.ScheduledContents)
                    {
                        if (regionIdString == scheduledContent.ContentUniqueId.ToString())
                        {
                            if (address.IsAdvance || address.IsRewind)
                            {
                                return DescribeAdvanceRewindBehavior(scheduledContent.Name, address.IsAdvance);
                            }
                            if (address.IsStartRegion || address.IsEndRegion)
                            {
                                return  DescribeStartEndRegionBehavior(scheduledContent.Name, address.IsStartRegion);
                            }
                            
                            // Get the id of the target.
                            var contentId = String.IsNullOrEmpty(address.ContentId) ? Guid.Empty : new Guid(address.ContentId);

                            ScheduledContent target = null;
                            // Stops the walk at the first descendant whose ContentUniqueId
                            // matches. An empty ContentId makes the walk look for Guid.Empty.
                            scheduledContent.IterateScheduledContents( 
                                (ScheduledContent schContent, out bool keepGoing) =>
                                {
                                    if (schContent.ContentUniqueId == contentId)
                                    {
                                        target = schContent;
                                    }
                                    keepGoing = (target == null);
                                });
                            if (target != null)
                            {
                                return DescribeBehavior(null, 0, scheduledContent.Name, target.Name);
                            }
                        }
                    }
                }
                else
                {
                    // An empty or Guid.Empty TemplateId is described as restarting the current
                    // scheduled template.
                    if ((address.TemplateId == Guid.Empty.ToString()) || string.IsNullOrEmpty(address.TemplateId))
                    {
                        return "Restart and play current scheduled template";
                    }
                    else if (address.TemplateId == targetScheduledItem.ContentUniqueId.ToString())
                    {
                        return "Play template '" + targetScheduledItem.Name + "'";
                    }
                }
            }
            return "Behavior target invalid";
        }

		public override void Assign( object source )
		{
			if (this != source)
			{
				base.Assign(source);
				var behavior = (PlayContentClickBehavior)source;
				// The address is deep-cloned when Cloning is set, so the copy does not share it
				// with the source.
				Address = Cloning ? Clone(behavior.Address) : behavior.Address;
				WantPush = behavior.WantPush;
			}
		}

		/// <summary>
		/// Returns true when contentId matches the template, content or region id of the address.
		/// Address must not be null when this is called.
		/// </summary>
		public override bool DeleteContent(string contentId)
		{
            return Address.TemplateId == contentId || 
                   Address.ContentId == contentId || 
                   Address.RegionId == contentId;
		}

        /// <summary>
        /// The base checks (type, arguments, condition, gesture) run first, which makes the cast
        /// safe. WantPush and the address must then match, and a null address equals only another
        /// null address.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            var behavior = (PlayContentClickBehavior)obj;
       
            if (WantPush != behavior.WantPush)
                return false;
            
            if (Address == null)
                return behavior.Address == null;

            return Address.Equals(behavior.Address);
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }

        /// <summary>
        /// Adds the address to the base list of dependent items when one is set.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                var dependentItems = new List<ILevel>(base.DependentPersistentItems);

                if (Address != null)
                    dependentItems.Add(Address);

                return dependentItems;
            }
        }
        #endregion

    }
}
