/*
 * Describes a click behavior that pops up an ordered list of content addresses to play in a
 * region. Only the first address's RegionId is used to name the region in display text, through a
 * lookup helper, a scan of the target item's children, or the raw id. When a playlist is copied,
 * AdjustReferences rebuilds the address list and drops addresses that cannot be remapped.
 * DeleteContent removes addresses that point at the deleted id. The addresses are also reported as
 * dependent persistent items, so they are handled along with this behavior.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
public class PopupListClickBehavior : ListClickBehavior
{
    public override bool AdjustReferences(IDataLookupHelper dataHelper, ScheduledContent sourceNode, Playlist sourcePlaylist,
                                          Playlist targetPlaylist)
    {
        // Builds a new list so that addresses which CreateAdjustedAddress cannot map (it returns
        // null) are dropped; the method still always returns true.
        IList<ContentAddress> newAddresses = new List<ContentAddress>(_addresses.Count);
        foreach(ContentAddress address in _addresses)
        {
            ContentAddress newAddress = CreateAdjustedAddress(dataHelper, sourcePlaylist, address);
            if(newAddress != null)
                newAddresses.Add(newAddress);
        }

        Addresses = newAddresses;

        return true;
    }

    private readonly IList<ContentAddress> _addresses = new List<ContentAddress>();

    [ExternalProperty("property_contentAddresses")]
    [XmlIgnore]
    public virtual IEnumerable<ContentAddress> Addresses
    {
        get { return _addresses; }
        set { this.ProcessListChange(_addresses, value); }
    }
    
    public virtual void AddContentAddress(ContentAddress data)
    {
        AddContentAddress(_addresses.Count, data);
    }

    /// <summary>
    /// Skips an address already present by Equals; an index greater than the count makes Insert
    /// throw ArgumentOutOfRangeException.
    /// </summary>
    public virtual void AddContentAddress(int index, ContentAddress data)
    {
        if(!_addresses.Contains(data))
            _addresses.Insert(index, data);
    }

    [XmlArray(nameof(Addresses))]
    public virtual ContentAddress[] SerializableAddresses
    {
        get { return new List<ContentAddress>(Addresses).ToArray(); }
        set { Addresses = new List<ContentAddress>(value); }
    }

    public override string ToString(IDataLookupHelper dataHelper)
    {
        string regionName = string.Empty;

        if(_addresses.Count > 0)
        {
            regionName = string.IsNullOrEmpty(_addresses[0].RegionId)
                         ? string.Empty
                         : FindRegionName(dataHelper, new Guid(_addresses[0].RegionId));
        }

        return ToString(regionName);
    }

    public override string ToString()
    {
        string regionId = string.Empty;
        if(_addresses.Count > 0)
            regionId = _addresses[0].RegionId;
        // Passes the region id, not a region name, so this text shows the raw GUID string.
        return ToString(regionId);
    }

    public override string ToString(ScheduledContent sourceScheduledItem, ScheduledContent targetScheduledItem)
    {
        if(targetScheduledItem == null)
            targetScheduledItem = sourceScheduledItem;

        string regionName = string.Empty;

        if(_addresses.Count > 0 && targetScheduledItem != null)
        {
            string regionId = _addresses[0].RegionId;

            // The loop does not break, so if several children match, the last match supplies the
            // name.
            foreach(ScheduledContent item in targetScheduledItem.ScheduledContents)
            {
                if(regionId == item.ContentUniqueId.ToString())
                    regionName = item.Name;
            }
        }

        return ToString(regionName);
    }

    private string ToString(string regionName)
    {
        var numItems = _addresses.Count;

        // An empty list is reported before the region check, so it never shows as an invalid
        // region.
        if(numItems == 0)
            return "No items to play";

        if(string.IsNullOrEmpty(regionName))
            return "Scheduled template region invalid";

        var pluralizeItems = numItems == 1 ? "item" : "items";

        return "Pop up list with " + numItems + " " + pluralizeItems + " to play in region '" + regionName + "'";
    }

    public override void Assign(object source)
    {
        if(!ReferenceEquals(this, source))
        {
            base.Assign(source);

            PopupListClickBehavior other = (PopupListClickBehavior)source;
            Addresses = Cloning ? CloneEnumerable(other.Addresses) : other.Addresses;
        }
    }

    public override bool DeleteContent(string contentId)
    {
        // Matches are collected first and removed afterwards, because removing from the list while
        // iterating over it would throw; a match is an address whose ContentId or RegionId equals
        // the id.
        IList<ContentAddress> addressesToDelete = new List<ContentAddress>();

        foreach(ContentAddress address in Addresses)
        {
            if(address.ContentId == contentId || address.RegionId == contentId)
                addressesToDelete.Add(address);
        }

        foreach(ContentAddress address in addressesToDelete)
            _addresses.Remove(address);

        // Always returns false, even when addresses were removed.
        return false;
    }

    public override bool Equals(object obj)
    {
        if(!base.Equals(obj))
            return false;

        PopupListClickBehavior other = (PopupListClickBehavior)obj;
        // Addresses are compared in order, so the same set in a different order is not equal.
        if(_addresses.Count == other._addresses.Count)
        {
            for(int i = 0; i < _addresses.Count; i++)
			{
				if(!_addresses[i].Equals(other._addresses[i]))
					return false;
			}

            return true;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return GetType().GetHashCode();
    }
    
    protected override IList<ILevel> DependentPersistentItems
    {
        get {
            // Copies the base list before appending, so the base property's list is left
            // unchanged.
            var dependent = new List<ILevel>(base.DependentPersistentItems);
            dependent.AddRange(Addresses);
            return dependent;
        }
    }
}
}
