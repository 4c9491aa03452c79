/*
 * Keeps one default Content per content type, keyed by the type's Name and limited to types in
 * ContentDescriptor.AllTypes. Every change made through SetDefault gives SaveKey a new Guid, and
 * Equals compares SaveKey together with the map. The stored contents are reported as dependent
 * persistent items, and Assign either clones or shares them depending on Cloning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel;

public class DatabaseDefaultContentSettings : BaseLevel
{
    /// <summary>
    /// The instance is never replaced; the DefaultsMap setter copies into it.
    /// </summary>
    private readonly SerializableDictionary<string, Content> _defaultsMap = new();
    
    public Guid                 SaveKey { get; set; }

    public SerializableDictionary<string, Content> DefaultsMap
    {
        get => _defaultsMap;
        set
        {
            _defaultsMap.Clear();
            // Assigning null just empties the map, and entries with null values are skipped.
            if (null == value) return;

            foreach (var kvp in value.Where(x => x.Value != null))
            {
                _defaultsMap[kvp.Key] = kvp.Value;
            }
        }
    }

    public IEnumerable<Content> DefaultContentItems => _defaultsMap.Values;

    /// <summary>
    /// Returns null both for types outside AllTypes and for types with no stored default.
    /// </summary>
    public Content? GetDefault( Type type )
    {
        if (!ContentDescriptor.AllTypes.Contains(type))
        {
            return null;
        }

        _defaultsMap.TryGetValue(type.Name, out var content);
        return content;
    }

    public bool SetDefault( Type type, Content? content )
    {
        if( !ContentDescriptor.AllTypes.Contains( type ) )
        {
            return false;
        }

        var didChange = false;
        // Keys use the simple type name, so two types with the same Name share one slot.
        var key = type.Name;
        if (content == null)
        {
            if (_defaultsMap.ContainsKey(key))
            {
                _defaultsMap.Remove(key);
                didChange = true;
            }
        }
        else if ( content!.IsDirty && _defaultsMap.ContainsKey(key) )
        {
            // Only update if the new content is dirty, to avoid overwriting default settings
            // that have already been updated.
            _defaultsMap[key] = content;
            didChange = true;
        }
        else if( !_defaultsMap.ContainsKey( key ) )
        {
            _defaultsMap.Add(key, content);
            didChange = true;
        }

        if (didChange)
        {
            // A fresh SaveKey makes this object unequal to copies taken before the change.
            SaveKey = Guid.NewGuid();
        }

        return didChange;
    }


    public override bool NameSpecified => false;

    public override bool Equals( object? obj )
    {
        var target = obj as DatabaseDefaultContentSettings;
        if( target == null ) return false;

        if( ReferenceEquals(this, obj) ) return true;

        return SaveKey == target.SaveKey &&
            EqualsHelpers.DictionaryEquals(DefaultsMap, target.DefaultsMap);
    }

    public override int GetHashCode()
    {
        // ReSharper disable NonReadonlyMemberInGetHashCode
        return HashHelper.GetHashCode( new List<object>( _defaultsMap.Values ) { SaveKey } );
        // ReSharper restore NonReadonlyMemberInGetHashCode
    }

    public override void Assign( object source )
    {
        if( this != source )
        {
            base.Assign( source );
            var s = (DatabaseDefaultContentSettings)source;

            // Without Cloning, the source's Content objects are shared, copied entry by entry into
            // this map through the DefaultsMap setter.
            DefaultsMap    = Cloning ? new SerializableDictionary<string, Content>( CloneDictionary(s.DefaultsMap) ) : s.DefaultsMap;
            SaveKey        = s.SaveKey;
        }
    }

    protected override IList<ILevel> DependentPersistentItems
    {
        get
        {
            var items = new List<ILevel>(base.DependentPersistentItems);
            // Each stored default is included with the base items.
            items.AddRange(_defaultsMap.Values.Where(x => x != null));
            return items;
        }
    }
}
