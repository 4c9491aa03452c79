/*
 * Supplies a base player context whose variable lookups, resource and content searches and font
 * collection go through an optional Channel and data helper. Runtime, global and domain variables
 * have empty setters and lookups that always report not found, so subclasses must override them to
 * store anything. The toggle methods read a value, flip it through the paired TrueValues and
 * FalseValues arrays, and write it back through the matching setter. Per-context objects live in a
 * lazily created ContextStorage tree of case-insensitively named child areas.
 */
using System;
using System.Collections.Generic;
using ZalvaTro.Base;
using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;

namespace ZalvaTro.Download.Context
{

  public class BasicContext : IPlayerContext
  {


    private ContextStorage _levelStorage;

    /// <summary>
    /// Leaves Channel and DataHelper null, so TryGetVariableValue reports not found and
    /// FindContentByName returns null.
    /// </summary>
    public BasicContext()
      : this( null, null )
    {
    }
    public BasicContext( Channel channel, IDataLookupHelper dataHelper )
    {
      Channel = channel;
      DataHelper = dataHelper;
    }


    /// <summary>
    /// The channel with which this context is associated.
    /// </summary>
    public Channel Channel { get; set; }

    public virtual IDataLookupHelper DataHelper { get; }

    public virtual TimeSource TimeSource
    {
      get
      {
        return TimeSource.Current;
      }
    }

    /// <summary>
    /// Lookup the variable's value in the Channel's (and its Directives') Variables.
    /// </summary>
    /// <param name="name">The variable name</param>
    /// <param name="value">The variable value, or null if value is missing or variable not found.</param>
    /// <returns>True if value found; false otherwise.</returns>
    public virtual bool TryGetVariableValue( string name, out string value )
    {
      // Without a channel there is nowhere to look, so the lookup fails rather than throwing.
      if ( Channel == null )
      {
        value = null;
        return false;
      }
      return Channel.TryGetVariableValue( name, DataHelper, out value );
    }

    /// <summary>
    /// Reads through TryGetVariableValue (channel variables) but writes through SetRuntimeVariable,
    /// which does nothing unless overridden. A missing or blank value counts as "0", so the first
    /// toggle writes "1". An unrecognised value such as "maybe" is logged and nothing is written.
    /// </summary>
    public virtual bool ToggleRuntimeVariable( string name )
    {
      string value;
      if ( !TryGetVariableValue( name, out value ) || String.IsNullOrWhiteSpace( value ) )
      {
        value = "0";
      }
      string result;
      bool isSet = TryToggleBoolean( value, out result );
      if ( isSet )
      {
        SetRuntimeVariable( name, result );
        return isSet;
      }
      else
      {
        Logger.Warn( "ToggleVariable: could not toggle value \"" + value + "\". Ignoring." );
        return isSet;
      }
    }
    /// <summary>
    /// Same flow as ToggleRuntimeVariable, but reads and writes the global store; here the read
    /// always fails, so it always computes "1".
    /// </summary>
    public virtual bool ToggleGlobalRuntimeVariable( string name )
    {
      string value;
      if ( !TryGetGlobalRuntimeVariableValue( name, out value ) || String.IsNullOrWhiteSpace( value ) )
      {
        value = "0";
      }
      string result;
      bool isSet = TryToggleBoolean( value, out result );
      if ( isSet )
      {
        SetGlobalRuntimeVariable( name, result );
        return isSet;
      }
      else
      {
        Logger.WarnFormat( "{0}: Could not toggle value \"{1}\". Ignoring.", "ToggleGlobalRuntimeVariable", value );
        return isSet;
      }
    }
    /// <summary>
    /// Same flow for the domain store; here the read always fails and the write is a no-op until
    /// overridden.
    /// </summary>
    public virtual bool ToggleDomainRuntimeVariable( string name )
    {
      string value;
      if ( !TryGetDomainRuntimeVariableValue( name, out value ) || String.IsNullOrWhiteSpace( value ) )
      {
        value = "0";
      }
      string result;
      bool isSet = TryToggleBoolean( value, out result );
      if ( isSet )
      {
        SetDomainRuntimeVariable( name, result );
        return isSet;
      }
      else
      {
        Logger.WarnFormat( "{0}: Could not toggle value \"{1}\". Ignoring.", "ToggleDomainRuntimeVariable", value );
        return isSet;
      }
    }

    /// <summary>
    /// Both arrays are index-aligned: the entry at index i in one is the opposite of the entry at
    /// index i in the other, e.g. "yes" at 2 pairs with "no" at 2.
    /// </summary>
    private static readonly string[] TrueValues = new[] { "1", "true", "yes", "y", "on" };
    private static readonly string[] FalseValues = new[] { "0", "false", "no", "n", "off" };


    /// <summary>
    /// Lower-cases with the current culture and does not trim, so " 1" is not recognised. An
    /// unrecognised value returns false with result false, the same result as a real false value,
    /// so callers must check the return value.
    /// </summary>
    public static bool TryGetBoolean( string value, out bool result )
    {
      if ( value == null )
      {
        result = false;
        return false;
      }
      value = value.ToLower();

      if ( Array.IndexOf( TrueValues, value ) >= 0 )
      {
        result = true;
        return true;
      }
      else if ( Array.IndexOf( FalseValues, value ) >= 0 )
      {
        result = false;
        return true;
      }
      else
      {
        result = false;
        return false;
      }
    }

    /// <summary>
    /// Finds the value in one array ignoring case, then returns the entry at the same index in the
    /// other array. The case state read from the input is applied to that entry, so "on" (index 4)
    /// becomes "off" and "y" (index 3) becomes "n". Null, blank or unlisted input returns null and
    /// false.
    /// </summary>
    public static bool TryToggleBoolean( string value, out string result )
    {
      if ( !String.IsNullOrWhiteSpace( value ) )
      {
        var index = Array.FindIndex( TrueValues, t => String.Equals( t, value, StringComparison.CurrentCultureIgnoreCase ) );
        if ( index >= 0 )
        {
          var caseState = Text.WordCaseState( value );
          result = Text.ApplyCaseState( FalseValues[index], caseState );
          return true;
        }
        else
        {
          index = Array.FindIndex( FalseValues, f => String.Equals( f, value, StringComparison.CurrentCultureIgnoreCase ) );
          if ( index >= 0 )
          {
            var caseState = Text.WordCaseState( value );
            result = Text.ApplyCaseState( TrueValues[index], caseState );
            return true;
          }
        }
      }
      result = null;
      return false;
    }

    /// <summary>
    /// The unset and set methods below are deliberate no-ops; the toggle methods call them and rely
    /// on overrides to persist values.
    /// </summary>
    public virtual void UnsetRuntimeVariable( string name )
    {
    }

    public virtual void UnsetGlobalRuntimeVariable( string name )
    {
    }

    public virtual void UnsetDomainRuntimeVariable( string name )
    {
    }

    public virtual void SetRuntimeVariable( string name, string value )
    {
    }

    public virtual void SetGlobalRuntimeVariable( string name, string value )
    {
    }

    public virtual void SetDomainRuntimeVariable( string name, string value )
    {
    }

    public virtual DeploymentAttributes DeploymentAttributes
    {
      get
      {
        return null;
      }
    }

    /// <summary>
    /// Reports not found; the toggle methods treat this as "0".
    /// </summary>
    public virtual bool TryGetRuntimeVariableValue( string name, out string value )
    {
      value = null;
      return false;
    }

    public virtual bool TryGetDomainRuntimeVariableValue( string name, out string value )
    {
      value = null;
      return false;
    }

    public virtual bool TryGetGlobalRuntimeVariableValue( string name, out string value )
    {
      value = null;
      return false;
    }

    public virtual bool TryGetCloudLabelValue( string name, out string value )
    {
      value = null;
      return false;
    }

    public virtual bool TryGetResourceValue( string name, out string value )
    {
      value = null;
      return false;
    }

    public virtual IEnumerable<ResourceDataSource> Resources
    {
      get
      {
        return Channel?.Resources;
      }
    }

    /// <summary>
    /// Guid.Empty marks the absence of a domain in this base context.
    /// </summary>
    public virtual Guid GetDomain()
    {
      return Guid.Empty;
    }

    /// <summary>
    /// Delegates to Storage, so the first access creates the storage area and its dictionary.
    /// </summary>
    public virtual IDictionary<string, object> Objects
    {
      get
      {
        return Storage.Objects;
      }
    }

    public event EventHandler<ResourcesNeededEventArgs> ResourcesNeeded;
    protected void OnResourcesNeeded( ResourcesNeededEventArgs e )
    {
      ResourcesNeeded?.Invoke( this, e );
    }

    public virtual void UpdateResources( IEnumerable<Event> resources, int sequenceNumber )
    {
    }

    public event EventHandler<VariableSetEventArgs> RuntimeVariableSet;
    protected virtual void OnRuntimeVariableSet( VariableSetEventArgs e )
    {
      RuntimeVariableSet?.Invoke( this, e );
    }
    /// <summary>
    /// Re-raises another context's variable event with the original sender. Events whose sender is
    /// this context are skipped, so they are not raised a second time.
    /// </summary>
    public virtual void OnRelatedContextRuntimeVariableSet( object sender, VariableSetEventArgs e )
    {
      if ( sender != this )
      {
        RuntimeVariableSet?.Invoke( sender, e );
      }
    }

    public event EventHandler ResourcesChanged;
    protected virtual void OnResourcesChanged( EventArgs e )
    {
      ResourcesChanged?.Invoke( this, e );
    }

    public event EventHandler CloudLabelsChanged;
    protected virtual void OnCloudLabelsChanged( EventArgs e )
    {
      CloudLabelsChanged?.Invoke( this, e );
    }

    /// <summary>
    /// The setter discards the value and the getter always returns null, so FormatProviderChanged
    /// is never raised from here.
    /// </summary>
    public virtual IFormatProvider FormatProvider
    {
      get
      {
        return null;
      }
      set
      {
      }
    }

    public event EventHandler FormatProviderChanged;
    protected virtual void OnFormatProviderChanged( EventArgs e )
    {
      FormatProviderChanged?.Invoke( this, e );
    }

    /// <summary>
    /// Gathers every resource data source from the channel, then returns the first whose Label
    /// matches the name, ignoring case with the invariant culture. With no channel the list stays
    /// empty and the result is null.
    /// </summary>
    public virtual ResourceDataSource FindResourceByName( string name )
    {
      var allResources = new List<ResourceDataSource>();
      Channel?.CollectAllResourceDataSources( allResources, DataHelper.Settings );

      foreach ( ResourceDataSource r in allResources )
      {
        if ( String.Equals( name, r.Label, StringComparison.InvariantCultureIgnoreCase ) )
        {
          return r;
        }
      }
      return null;
    }

    public virtual Content FindContentByName( string name )
    {
      return DataHelper?.FindContentByName( name );
    }

    public virtual void UpdateCloudLabels( IDictionary<string, string> cloudLabels )
    {
    }

    /// <summary>
    /// Created on first read, so it is never null when read. Assigning replaces the whole tree,
    /// including child areas and Objects.
    /// </summary>
    public ContextStorage Storage
    {
      get
      {
        return _levelStorage ?? ( _levelStorage = new ContextStorage() );
      }
      set
      {
        _levelStorage = value;
      }
    }

    public ContextStorage GetChildStorage( string name )
    {
      return Storage.GetChildStorage( name );
    }

    /// <summary>
    /// Returns a new empty dictionary on each read, so entries added by a caller are lost.
    /// </summary>
    public virtual IDictionary<string, string> CloudLabels
    {
      get
      {
        return new Dictionary<string, string>();
      }
    }

    /// <summary>
    /// Returns an empty list when there is no channel, never null.
    /// </summary>
    public virtual IEnumerable<CustomFont> GetCustomFonts()
    {
      var fonts = new List<CustomFont>();
      Channel?.CollectAllFonts( fonts );
      return fonts;
    }

  }

  /// <summary>
  /// Holds an object bag and named child areas. Both are created on first use, so unused instances
  /// allocate nothing.
  /// </summary>
  public class ContextStorage
  {

    private Dictionary<string, object> _objects;
    public virtual IDictionary<string, object> Objects
    {
      get
      {
        return _objects ?? ( _objects = new Dictionary<string, object>() );
      }
    }


    private Dictionary<string, ContextStorage> _childrenStorageAreas;
    /// <summary>
    /// Upper-cases the name with the invariant culture, so "Level" and "LEVEL" return the same
    /// child. The first request creates and stores an empty area; later requests return that same
    /// instance. A null name throws when it is upper-cased.
    /// </summary>
    public ContextStorage GetChildStorage( string name )
    {
      name = name.ToUpperInvariant();
      ContextStorage childStorage = null;
      if ( _childrenStorageAreas == null )
      {
        _childrenStorageAreas = new Dictionary<string, ContextStorage>();
      }
      if ( _childrenStorageAreas.ContainsKey( name ) )
      {
        childStorage = _childrenStorageAreas[name];
      }
      else
      {
        childStorage = new ContextStorage();
        _childrenStorageAreas[name] = childStorage;
      }
      return childStorage;
    }
  }

}
