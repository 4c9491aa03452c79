/*
 * Describes one file in a content manifest: its hash value and method, how many bytes were hashed,
 * its origin URL, its path, the relative directories it is listed under, and an ETag and
 * last-modified date. FileName is derived from Path on first read and cached until Path is set
 * again. RelativeDirs stays null until a directory is added. Assign copies every member and gives
 * the target its own RelativeDirs list, and Clone builds a new entry through Assign.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel;


[Serializable]
public class ContentManifestEntry : ICloneable
{
  public virtual  string                    HashValue        { get; set; } = String.Empty;

  /// <summary>
  /// Starts at -1 until set.
  /// </summary>
  public          long                      HashByteCount    { get; set; } = -1;

  public virtual  DynamicUrl                OriginalLocation { get; set; }

  private string _path = String.Empty;

  public virtual  string                    Path
  {
    get => _path;

    set
    {
      _path = value;
      // Clearing the cache makes the next FileName read recompute from the new path.
      InvalidateFileName();
    }
  }

  private string? _fileName;

  private void InvalidateFileName()
  {
    _fileName = null;
  }

  [XmlIgnore]
  public string FileName
  {
    get
    {
      if (_fileName == null)
      {
        try
        {
          // If GetFileName throws, an empty name is cached and not retried until Path changes.
          _fileName = System.IO.Path.GetFileName( _path );
        }
        catch
        {
          _fileName = String.Empty;
        }
      }

      return _fileName;
    }
  }

  [XmlIgnore]
  public bool HasSubDirs => RelativeDirs?.Find( entryRelativeDir => !string.IsNullOrEmpty( entryRelativeDir ) ) != null;

  /// <summary>
  /// Returns true if the supplied relativeDir is part of the list of relative dirs for this entry.
  /// </summary>
  /// <returns>true if the supplied relativeDir is null or empty and the list is null or empty. Otherwise true only if the list contains the supplied relativeDir.</returns>
  public bool HasRelativeDir( string? relativeDir )
  {
    if( ( RelativeDirs == null || RelativeDirs.Count == 0 ) &&
        string.IsNullOrEmpty( relativeDir ) )
    {
      return true;
    }

    // A null relativeDir is compared as an empty string. If the list is null and relativeDir is
    // non-empty, the result is false.
    return RelativeDirs?.Find( entryRelativeDir => string.Equals( entryRelativeDir, ( relativeDir ?? string.Empty ), StringComparison.OrdinalIgnoreCase ) ) != null;
  }

  public virtual  List<string>?             RelativeDirs { get; set; }

  /// <summary>
  /// Unlike AddRelativeDir, this appends without a duplicate check and adds no empty-string entry.
  /// </summary>
  public void AddNewRelativeDir( string? relativeDir )
  {
    if( string.IsNullOrEmpty( relativeDir ) )
      return;

    EnsureRelativeDirsCreated();
    RelativeDirs!.Add( relativeDir );
  }

  public void AddRelativeDir( string? relativeDir )
  {
    if( HasRelativeDir( relativeDir ) )
      return;

    EnsureRelativeDirsCreated();
    // Example: with no directories, AddRelativeDir("img") gives ["img", ""]. The added empty entry
    // keeps HasRelativeDir(null) true, as it was when the list was empty. AddRelativeDir(null) on
    // an empty list adds nothing, since HasRelativeDir already returns true.
    bool add00 = RelativeDirs!.Count == 0;
    RelativeDirs!.Add( relativeDir ?? string.Empty );
    if( add00 && !string.IsNullOrEmpty( relativeDir ) )
    {
      RelativeDirs!.Add( string.Empty );
    }
  }

  private void EnsureRelativeDirsCreated()
  {
    RelativeDirs ??= new List<string>();
  }

  [XmlIgnore]
  public HashValueMethod    HashMethod       { get; set; }

  [XmlElement("HashMethod")]
  public string SerializableHashMethod
  {
    get => HashMethod.ToString();

    // Strings that EnumUtils.Convert cannot map fall back to EntireFile.
    set => HashMethod = EnumUtils.Convert(this, value, HashValueMethod.EntireFile);
  }

  public string?            ETag { get; set; }
  public DateTime?          LastModifiedDate { get; set; }

  public virtual bool Matches( string hashValue )
  {
    return String.Equals(HashValue, hashValue, StringComparison.OrdinalIgnoreCase);
  }
  public override string ToString()
  {
    return $"{FileName}, Hash={HashValue}, HashMethod={HashMethod}, HashByteCount={HashByteCount}";
  }

  public virtual void Assign( ContentManifestEntry source )
  {
    HashValue        = source.HashValue;
    HashMethod       = source.HashMethod;
    HashByteCount    = source.HashByteCount;
    Path             = source.Path;
    OriginalLocation = source.OriginalLocation;
    // The list is copied so that later adds on either entry do not affect the other.
    RelativeDirs     = source.RelativeDirs == null ? null : new List<string>(source.RelativeDirs);
    ETag             = source.ETag;
    LastModifiedDate = source.LastModifiedDate;
  }

  public virtual object Clone()
  {
    var clone = new ContentManifestEntry();
    clone.Assign( this );
    return clone;
  }

  public enum HashValueMethod
  {
    EntireFile,
    Sparse
  }
}
