/*
 * Settings for hashing manifest files: a byte limit, whether sparse hashes are computed, and a
 * list of extensions that need a full-file hash. The extension list is normalized by its setter,
 * and HasFullHashExtension tests a path's extension against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.DataModel;

[Serializable]
public class ContentManifestOptions
{
  /// <summary>
  /// Defaults: 20000 bytes, sparse hashing on, no full-hash extensions.
  /// </summary>
  public ContentManifestOptions() : this( (long)20000, true, null )
  {
  }

  public ContentManifestOptions( long maxBytesToHash,
                                 bool computeSparseHashValues,
                                 IEnumerable<string>? fullHashComputationExtensions
                               )
  {
    // The 20000-byte floor is applied only here; the property setter does not clamp. Example:
    // passing 5000 gives 20000.
    MaxBytesToHash = Math.Max( maxBytesToHash, 20000 );
    ComputeSparseHashValues = computeSparseHashValues;
    FullHashComputationExtensions = fullHashComputationExtensions == null ? new string[ 0 ] : fullHashComputationExtensions.ToArray(); // Use the settor because it normalizes the list.
  }

  public long MaxBytesToHash { get; set; }
  public bool ComputeSparseHashValues { get; set; }
  private string[] _fullHashComputationExtensions;
  public string[]  FullHashComputationExtensions
  {
    get => _fullHashComputationExtensions;

    set
    {
      if( null == value )
      {
        _fullHashComputationExtensions = new string[ 0 ];
      }
      else
      {
        // Drops nulls, trims, then drops empties. Example: [" .mp4 ", null, " "] becomes [".mp4"].
        // GetExtension returns the leading dot, so an entry of "mp4" without the dot never
        // matches.
        _fullHashComputationExtensions = ( from ext in value
                                           where null != ext
                                           select ext.Trim() ).Where(ext => !string.IsNullOrEmpty(ext)).ToArray();
      }
    }
  }

  public bool HasFullHashExtension( string path )
  {
    try
    {
      string pathExt = System.IO.Path.GetExtension( path );
      // Case-insensitive. A path without an extension yields an empty string, which never matches
      // because empties were removed.
      return FullHashComputationExtensions.Any( fullHashExt => String.Equals( fullHashExt, pathExt, StringComparison.OrdinalIgnoreCase ) );
    }
    catch( Exception ex )
    {
      // Any failure is logged and treated as not needing a full hash.
      Logging.Logger.Error( "ContentManifestEntryBuilder.HasFullHashExtension failed.", ex );
      return false;
    }
  }
}
