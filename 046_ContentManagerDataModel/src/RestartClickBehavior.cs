/*
 * Describes a click behavior that restarts the sequence playing in one region, which is identified
 * by a Guid string. AdjustReferences succeeds only when that region still resolves through the
 * lookup helper. DeleteContent reports true when the deleted id is that region. Display text
 * resolves the id to a region name through a helper or the target item's children, or falls back
 * to the raw id.
 */
using System;

namespace ContentManager.DataModel
{
    public class RestartClickBehavior : InteractiveClickBehavior
    {
        public RestartClickBehavior()
        {
        }

        public RestartClickBehavior(string regionId)
            : this()
        {
            Region = regionId;
        }

private string _regionId;

public override void InitializeDefault(ScheduledContent schContent)
{
	ScheduledFormatTemplateRegion parentRegion = null;
	if(schContent != null)
		parentRegion = schContent.FindParentRegion();
	// With no parent region, Region becomes the string form of Guid.Empty.
	Region = (parentRegion != null ? parentRegion.ContentUniqueId : Guid.Empty).ToString();
}

public override bool AdjustReferences(IDataLookupHelper dataHelper, ScheduledContent sourceNode, Playlist sourcePlaylist,
                                      Playlist targetPlaylist)
{
    // An empty id fails first, so new Guid is never called on it; a malformed id throws
    // FormatException.
    return !string.IsNullOrEmpty(_regionId) && dataHelper.FindRegion(new Guid(_regionId)) != null;
}

public override bool DeleteContent(string contentId)
{
    return _regionId == contentId;
}

[ExternalProperty("property_regionId")]
public virtual string Region
{
    get { return _regionId; }
    set { _regionId = value; }
}

public override string ToString(IDataLookupHelper dataHelper)
{
    string regionName = string.IsNullOrEmpty(Region) ? string.Empty : FindRegionName(dataHelper, new Guid(Region));
    return ToString(regionName);
}

public override string ToString(ScheduledContent sourceScheduledItem, ScheduledContent targetScheduledItem)
{
    if(targetScheduledItem == null)
        targetScheduledItem = sourceScheduledItem;

    string regionName = null;

    // Stops at the first child whose id matches; if none matches, the name stays null and the
    // invalid-target text is returned.
    foreach(ScheduledContent region in targetScheduledItem.ScheduledContents)
        if(Region == region.ContentUniqueId.ToString())
        {
            regionName = region.Name;
            break;
        }
    
    return ToString(regionName);
}

private string ToString(string regionName)
{
	if(string.IsNullOrEmpty(regionName))
		return "Behavior target invalid";

	return string.Format("Restart sequence in region '{0}'", regionName);
}

public override string ToString()
{
    // Shows the raw region id rather than a name.
    return ToString(Region);
}

public override void Assign(object source)
{
    if(!ReferenceEquals(this, source))
    {
        base.Assign(source);

        RestartClickBehavior other = (RestartClickBehavior)source;
        Region = other.Region;
    }
}

public override bool Equals(object obj)
{
    if(!base.Equals(obj))
        return false;

    RestartClickBehavior other = (RestartClickBehavior)obj;
    // Equality needs only base equality and the same region id string.
    return Region == other.Region;
}

public override int GetHashCode()
{
    return GetType().GetHashCode();
}
    }
}
