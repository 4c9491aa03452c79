/*
 * Holds a list of manifest entries and finds the first entry matching a hash value, optionally
 * narrowed by original location, by path, or instead by file name and relative directory. Every
 * lookup is a linear scan over Entries that returns null when nothing matches. Hash comparison
 * goes through ContentManifestEntry.Matches, which ignores case.
 */
using ZalvaTro.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.DataModel;

[Serializable]
public class ContentManifest
{
    private List<ContentManifestEntry> _entries = new List<ContentManifestEntry>();


    public virtual List<ContentManifestEntry> Entries
    {
      get => _entries;
      set => _entries = value;
    }

    public ContentManifestEntry FindByHashValue( string hashValue )
    {
        var entry = _entries.FirstOrDefault( entry => entry.Matches( hashValue ) );
        return entry;
    }

    public ContentManifestEntry FindByHashValueAndLocation( string hashValue, DynamicUrl originalLocation )
    {
        // Location equality is decided by EqualsHelpers.ObjectEquals rather than by reference.
        var entry = _entries.FirstOrDefault( entry => entry.Matches( hashValue ) &&
                                                      EqualsHelpers.ObjectEquals( originalLocation, entry.OriginalLocation ) );
        return entry;
    }

    public ContentManifestEntry FindByHashValueAndPath( string hashValue, string path )
    {
        // The path must match the whole stored path, ignoring case.
        var entry = _entries.FirstOrDefault( entry => entry.Matches( hashValue ) &&
                                                      String.Equals( entry.Path, path, StringComparison.OrdinalIgnoreCase ) );
        return entry;
    }

    public ContentManifestEntry FindByNameAndRelativeDir( string fileName, string relativeDir )
    {
        // Ignores hashes; directory matching follows HasRelativeDir, so a null or empty
        // relativeDir matches entries that have no relative directories.
        var entry = _entries.FirstOrDefault( entry => String.Equals( entry.FileName, fileName, StringComparison.OrdinalIgnoreCase ) &&
                                                      entry.HasRelativeDir( relativeDir ) );
        return entry;
    }
}
