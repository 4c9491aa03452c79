/*
 * Describes a click behavior that pops up a list built from a directory path, filtered by search
 * patterns, refreshed on an interval and played in a scheduled template region. The region is held
 * as a Guid string and is resolved to a display name only when text is built, either through a
 * lookup helper or by searching the target template's regions. The search patterns have three
 * views over one list: the live list, a JSON string for database storage and an array for XML. The
 * update interval likewise has a TimeSpan form and a tick form for storage.
 */
using System;
using System.Collections.Generic;
using ContentManager.Util;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
public class PopupDirectoryListClickBehavior : ListClickBehavior, IUpdatable
{
	public PopupDirectoryListClickBehavior()
	{
	}

public override void InitializeDefault(ScheduledContent schContent)
{
	ScheduledFormatTemplateRegion parentRegion = null;
	if(schContent != null)
		parentRegion = schContent.FindParentRegion();
	
	// When no parent region is found, this stores the string form of Guid.Empty instead of leaving
	// the id null.
	_regionId = (parentRegion != null ? parentRegion.ContentUniqueId : Guid.Empty).ToString();
}

public override bool AdjustReferences(IDataLookupHelper dataHelper, ScheduledContent sourceNode,
                                      Playlist sourcePlaylist, Playlist targetPlaylist)
{
    // Holds no content references that need remapping, so it always reports success without
    // changing anything.
    return true;
}

private string _path = string.Empty;

[ExternalProperty("property_path")]
public virtual string Path
{
    get { return _path; }
    set { _path = value; }
}

private string _regionId;

[ExternalProperty("property_regionId")]
public virtual string RegionId
{
    get { return _regionId; }
    set { _regionId = value; }
}

private readonly IList<string> _searchPatterns = new List<string>();
[XmlIgnore]
public virtual IList<string> SearchPatterns
{
    get { return _searchPatterns; }
    // The backing list is readonly, so assignment goes through ProcessListChange on that same list
    // rather than replacing it.
    set { this.ProcessListChange(_searchPatterns, value, "Pop-up directory patterns"); }
}

[XmlIgnore]
public virtual string DbSerializableSearchPatterns
{
    get { return JsonListSerializer.Serialize(_searchPatterns); }
    // Deserializes into the existing list, so the JSON form and the live list always share one
    // store.
    set { JsonListSerializer.Deserialize(value, _searchPatterns); }
}

[XmlArray(nameof(SearchPatterns))]
public virtual string[] SerializableSearchPatterns
{
    get { return new List<string>(SearchPatterns).ToArray(); }
    // Routes through the SearchPatterns setter, so XML loading takes the same change-processing
    // path as code assignment.
    set { SearchPatterns = new List<string>(value); }
}

private TimeSpan _updateInterval = TimeSpan.FromDays(1d);

[XmlIgnore]
[ExternalProperty("property_updateInterval")]
public virtual TimeSpan UpdateInterval
{
    get { return _updateInterval; }
    set
    {
        // Values below one minute are silently ignored, so setting 30 seconds keeps the previous
        // value (the default is one day).
        if(value >= TimeSpan.FromMinutes(1d))
            _updateInterval = value;
    }
}

public virtual long UpdateIntervalTicks
{
    get { return UpdateInterval.Ticks; }
    // Goes through UpdateInterval, so a tick count below one minute is dropped in the same way.
    set { UpdateInterval = new TimeSpan(value); }
}

public override string ToString(IDataLookupHelper dataHelper)
{
	// new Guid throws FormatException if RegionId is non-empty but is not a GUID string.
	return ToString(string.IsNullOrEmpty(RegionId)
                    ? string.Empty
                    : FindRegionName(dataHelper, new Guid(RegionId)));
}

public override string ToString(ScheduledContent sourceScheduledItem, ScheduledContent targetScheduledItem)
{
    if(targetScheduledItem == null)
        targetScheduledItem = sourceScheduledItem;

    string regionName = null;
    // A region name is found only when the target is a ScheduledFormatTemplate; any other target
    // gives a null name and the invalid-region text.
    if(!string.IsNullOrEmpty(RegionId) && targetScheduledItem is ScheduledFormatTemplate sft)
        regionName = sft.Template.RegionById(new Guid(RegionId))?.Name;

    return ToString(regionName);
}

private string ToString(string regionName)
{
	// The region is checked before the path, so a behavior with neither set reports the region
	// problem.
	if(string.IsNullOrEmpty(regionName))
		return "Scheduled template region invalid";

	if(string.IsNullOrEmpty(Path))
		return "Directory not set";

	return string.Format("Pop up list from directory '{0}' to play in region '{1}'", Path, regionName);
}

public override void Assign(object source)
{
    if(!ReferenceEquals(this, source))
    {
        base.Assign(source);

        var other = (PopupDirectoryListClickBehavior)source;
        Path = other.Path;
        RegionId = other.RegionId;

        // When cloning, the patterns are copied into a new list; otherwise the other instance's
        // list object is passed to the setter.
        SearchPatterns = (Cloning
                                             ? new List<string>(CloneEnumerable(other.SearchPatterns))
                                             : other.SearchPatterns);

        UpdateInterval = other.UpdateInterval;
    }
}

public override bool DeleteContent(string contentId)
{
    return false;
}

public override bool Equals(object obj)
{
    // base.Equals must pass before the cast below; the patterns are then compared in order.
    if(!base.Equals(obj))
        return false;

    PopupDirectoryListClickBehavior other = (PopupDirectoryListClickBehavior)obj;
    if(Path == other.Path && UpdateInterval == other.UpdateInterval && RegionId == other.RegionId
      && SearchPatterns.Count == other.SearchPatterns.Count)
    {
        for(int i = 0; i < SearchPatterns.Count; i++)
        {
            if(SearchPatterns[i] != other.SearchPatterns[i])
                return false;
        }

        return true;
    }

    return false;
}

public override int GetHashCode()
{
    // The hash comes from the type alone, so equal instances always share a hash whatever their
    // fields hold.
    return GetType().GetHashCode();
}
}
}
