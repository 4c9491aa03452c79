/*
 * Holds the player's runtime status: active channel and when it changed, screen bounds, running
 * state, last content played, last error, and update time. It also keeps a three-level store of
 * persisted variables keyed by deployment id, Guid domain and variable name. A single _isDirty
 * flag covers the whole object, and nothing records which value changed. Every setter takes _lock
 * and calls MarkDirty only when the value really changes, with DateTime setters converting to UTC
 * before comparing. Assign copies another status through those setters and deep-copies the
 * variable store under the source's lock. AssignAndInheritDirty follows that by setting the flag
 * to match the source. A second Assign overload fills the same fields from a SignageStatus.
 */
using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Class that represents the context for operation of this instance of the Player.
    /// </summary>
    /// <remarks>
    /// The settings in this class are combinations of user intent and state information.
    /// </remarks>
    [ Serializable( ) ]
    public class ProfileStatus
    {
        #region IsDirty

        /// <summary>
        /// True if any property has changed since the status was last saved to disk.
        /// </summary>
        [ System.Xml.Serialization.XmlIgnore ]
        public bool IsDirty
        {
            get
            {
                lock ( _lock )
                    return _isDirty;
            }
        }

        /// <summary>
        /// Setters call this while already holding _lock; the re-entrant lock lets them do so
        /// without blocking.
        /// </summary>
        public void MarkDirty( )
        {
            lock ( _lock )
                _isDirty = true;
        }

        public void MarkClean( )
        {
            lock ( _lock )
                _isDirty = false;
        }

        #endregion IsDirty

        #region ActiveChannel

        /// <summary>
        /// The channel that is actually active.
        /// </summary>
        /// <remarks>
        /// This is not necessarily the same as the channel selected by the user (e.g., signage
        /// events or tags, profile overrides).
        /// </remarks>
        public string? ActiveChannelId
        {
            get
            {
                lock ( _lock )
                    return _activeChannelId;
            }
            set
            {
                lock ( _lock )
                {
                    // Ordinal string comparison, so null and an empty id count as different
                    // values.
                    if ( _activeChannelId != value )
                    {
                        _activeChannelId = value;
                        MarkDirty( );
                    }
                }
            }
        }

        #endregion ActiveChannel

        #region WhenActiveChannelChanged

        /// <summary>
        /// When the last-known active channel placed onto the CM database (UTC).
        /// </summary>
        /// <remarks>
        /// This is a CM timestamp, and this value is set, not by this Player instance
        /// but, by the last Signage instance that wrote to this profile.
        /// </remarks>
        public DateTime WhenActiveChannelChanged
        {
            get
            {
                lock ( _lock )
                    return _whenActiveChannelChanged;
            }
            set
            {
                lock ( _lock )
                {
                    // Converting before comparing matters because DateTime equality compares ticks
                    // and ignores Kind. Suppose 15:00 UTC is stored on a machine at UTC-5.
                    // Assigning 10:00 Local converts to 15:00 UTC, compares equal and leaves the
                    // flag alone. The conversion treats an Unspecified value as local.
                    value = value.ToUniversalTime( );
                    if ( _whenActiveChannelChanged != value )
                    {
                        _whenActiveChannelChanged = value;
                        MarkDirty( );
                    }
                }
            }
        }

        #endregion

        #region ScreenSize

        public Rectangle ScreenBounds
        {
            get
            {
                lock ( _lock )
                    return _screenBounds;
            }
            set
            {
                lock ( _lock )
                {
                    // Rectangle inequality compares all four fields, so a move or a resize marks
                    // dirty.
                    if ( _screenBounds != value )
                    {
                        _screenBounds = value;
                        MarkDirty( );
                    }
                }
            }
        }

        #endregion ScreenSize

        #region IsRunning

        public bool IsRunning
        {
            get
            {
                lock ( _lock )
                    return _isRunning;
            }
            set
            {
                lock ( _lock )
                {
                    if ( _isRunning != value )
                    {
                        _isRunning = value;
                        MarkDirty( );
                    }
                }
            }
        }

        #endregion IsRunning

        #region WhenUpdated

        public DateTime WhenUpdated
        {
            get
            {
                lock ( _lock )
                    return _whenUpdated;
            }
            set
            {
                // Converted outside the lock because only the argument is touched. The comparison
                // then follows the same UTC rule as WhenActiveChannelChanged.
                value = value.ToUniversalTime( );
                lock ( _lock )
                {
                    if ( _whenUpdated != value )
                    {
                        _whenUpdated = value;
                        MarkDirty( );
                    }
                }
            }
        }

        #endregion WhenUpdated

        #region LastContentPlayed

        public PlayedContent? LastContentPlayed
        {
            get
            {
                lock ( _lock )
                    return _lastContentPlayed;
            }
            set
            {
                lock ( _lock )
                {
                    // The comparison decides whether a new played-content value counts as a
                    // change; only then is it stored and the flag set.
                    if ( !PlayedContent.Equals( _lastContentPlayed, value ) )
                    {
                        _lastContentPlayed = value;
                        MarkDirty( );
                    }
                }
            }
        }

        #endregion LastContentPlayed

        #region LastErrorMessage

        public string? LastErrorMessage
        {
            get
            {
                lock ( _lock )
                    return _lastErrorMessage;
            }
            set
            {
                lock ( _lock )
                {
                    // Repeating the same text leaves the flag alone, while changing the text or
                    // clearing it to null marks dirty.
                    if ( _lastErrorMessage != value )
                    {
                        _lastErrorMessage = value;
                        MarkDirty( );
                    }
                }
            }
        }

        #endregion LastErrorMessage

        #region LastErrorTime

        public DateTime LastErrorTime
        {
            get
            {
                lock ( _lock )
                    return _lastErrorTime;
            }
            set
            {
                // Same UTC normalisation as WhenUpdated, so a time equal to the stored instant
                // does not mark dirty.
                value = value.ToUniversalTime( );
                lock ( _lock )
                {
                    if ( _lastErrorTime != value )
                    {
                        _lastErrorTime = value;
                        MarkDirty( );
                    }
                }
            }
        }

        #endregion LastErrorTime

        #region PersistedVariables

        /// <summary>
        /// The field starts as an empty dictionary and the setter never stores null, so the getter
        /// always returns a dictionary. It returns the live store, and edits made directly through
        /// it do not call MarkDirty.
        /// </summary>
        public SerializableDictionary<string, SerializableDictionary<Guid, SerializableDictionary<string, string>>> PersistedVariables
        {
            get
            {
                lock ( _lock )
                    return _persistedVariables;
            }
            set
            {
                lock ( _lock )
                {
                    // Assigning the same instance does nothing. Otherwise the current dictionary
                    // is emptied in place, so references handed out earlier see it empty, and it
                    // is then replaced unless the value is null. Assigning null therefore leaves
                    // an empty store and still marks dirty.
                    if ( !ReferenceEquals( _persistedVariables, value ) )
                    {
                        _persistedVariables.Clear( );
                        if ( value is not null )
                            _persistedVariables = value;
                        MarkDirty( );
                    }
                }
            }
        }

        /// <summary>
        /// Creates any missing deployment and domain levels on the way down. Returns true if
        /// anything was created or the stored value differed. From an empty store, ("d", g, "k",
        /// "v") creates both levels and returns true. Repeating the call returns false and does not
        /// mark dirty. Passing "w" instead overwrites the value and returns true.
        /// </summary>
        public bool SetPersistedVariable(
            string deploymentId,
            Guid domain,
            string key,
            string value )
        {
            lock ( _lock )
            {
            var result = false;

            // These methods take _lock, like the property accessors.
            if ( !_persistedVariables.ContainsKey( deploymentId ) )
            {
                var subDict = new SerializableDictionary<Guid, SerializableDictionary<string, string>>();
                _persistedVariables[ deploymentId ] = subDict;
                    result = true;
            }
            if ( !_persistedVariables[ deploymentId ].ContainsKey( domain ) )
            {
                var subSubDict = new SerializableDictionary<string, string>();
                _persistedVariables[ deploymentId ][ domain ] = subSubDict;
                    result = true;
            }
            // A missing key, or a stored string that differs ordinally, triggers the write.
            if ( !_persistedVariables[ deploymentId ][ domain ].ContainsKey( key ) ||
                ( _persistedVariables[ deploymentId ][ domain ][ key ] != value ) )
            {
                _persistedVariables[ deploymentId ][ domain ][ key ] = value;
                result = true;
            }

            if ( result )
                MarkDirty( );

            return result;
            }
        }

        /// <summary>
        /// Returns true and marks dirty only when all three levels exist and the key is removed.
        /// Any missing level returns false. Domain and deployment dictionaries left empty by the
        /// removal stay in place.
        /// </summary>
        public bool ClearPersistedVariable(
            string deploymentId,
            Guid domain,
            string key )
        {
            lock ( _lock )
            {
            var result = false;

            if ( _persistedVariables.ContainsKey( deploymentId ) &&
                _persistedVariables[ deploymentId ].ContainsKey( domain ) &&
                _persistedVariables[ deploymentId ][ domain ].ContainsKey( key ) )
            {
                _persistedVariables[ deploymentId ][ domain ].Remove( key );
                result = true;
            }

            if ( result )
                MarkDirty( );

            return result;
            }
        }

        #endregion PersistedVariables

        /// <summary>
        /// Copy not just equivalent but identical (2-phase copy: Assign and AssignAndInheritDirty).
        /// </summary>
        public virtual void Assign( ProfileStatus source )
        {
            // Self-assignment returns here, so the dirty flag is left as it was.
            if ( this == source )
                return;

            // Each value goes through this instance's setters, which take this instance's lock and
            // mark dirty on a change. The source is read one getter at a time under its own lock.
            this.ActiveChannelId = source.ActiveChannelId;
            this.IsRunning = source.IsRunning;
            this.LastContentPlayed = source.LastContentPlayed;
            this.LastErrorMessage = source.LastErrorMessage;
            this.LastErrorTime = source.LastErrorTime;
            this.ScreenBounds = source.ScreenBounds;
            this.WhenActiveChannelChanged = source.WhenActiveChannelChanged;
            this.WhenUpdated = source.WhenUpdated;
            SerializableDictionary<string, SerializableDictionary<Guid, SerializableDictionary<string, string>>> clonedVars;
            // The source's store is cloned while the source's lock is held, so its own locked
            // methods cannot change it mid-copy. This instance's lock is taken only afterwards, by
            // the setter, so the two locks are never held together.
            lock ( source._lock )
                clonedVars = ClonePersistedVariables( source._persistedVariables );
            // The clone is always a new reference, so the setter always replaces the store and
            // marks dirty, even when the contents match.
            this.PersistedVariables = clonedVars;
        }

        /// <summary>
        /// Builds new dictionaries at all three levels and copies the string values, so later edits
        /// to either store do not affect the other. For example, {"d": {g: {"k": "v"}}} yields an
        /// equal but separate nested structure, and an empty source yields an empty result. The
        /// caller must hold the lock of the store being read, as Assign does.
        /// </summary>
        private SerializableDictionary<string, SerializableDictionary<Guid, SerializableDictionary<string, string>>> ClonePersistedVariables(
            SerializableDictionary<string, SerializableDictionary<Guid, SerializableDictionary<string, string>>> sourceVars )
        {
            var result = new SerializableDictionary<string, SerializableDictionary<Guid, SerializableDictionary<string, string>>>();

            foreach ( var kvp1 in sourceVars )
            {
                result[ kvp1.Key ] = new SerializableDictionary<Guid, SerializableDictionary<string, string>>( );
                foreach ( var kvp2 in sourceVars[ kvp1.Key ] )
                {
                    result[ kvp1.Key ][ kvp2.Key ] = new SerializableDictionary<string, string>( );
                    foreach ( var kvp3 in sourceVars[ kvp1.Key ][ kvp2.Key ] )
                    {
                        result[ kvp1.Key ][ kvp2.Key ][ kvp3.Key ] = kvp3.Value;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Assign always marks dirty through PersistedVariables, so the flag is then overwritten
        /// with the source's. A clean source leaves this instance clean even if values changed.
        /// </summary>
        public void AssignAndInheritDirty( ProfileStatus source )
        {
            Assign( source );
            if ( source.IsDirty )
                MarkDirty( );
            else
                MarkClean( );
        }

        /// <summary>
        /// Convert from a SignageStatus to a ProfileStatus.
        /// </summary>
        /// <remarks>
        /// Necessary for migration, when ProfileStatus objects are set by Signage,
        /// until all the Players have been updated to passively pull a new Profile record,
        /// and Signage instances are no longer writing SignageStatus objects.
        /// </remarks>
        public virtual void Assign( SignageStatus source )
        {
            // Legacy fields map onto the newer names through the same setters, so times become UTC
            // and only real changes mark dirty. The persisted variables are left untouched.
            ActiveChannelId = source.ActiveConfiguration;
            IsRunning = source.PlayerRunning;
            LastContentPlayed = source.LastContentPlayed;
            LastErrorMessage = source.LastErrorMessage;
            LastErrorTime = source.LastErrorTime;
            // The source supplies only a size, so the bounds are anchored at the origin. A 1920 by
            // 1080 size gives a rectangle at (0, 0) with that width and height.
            ScreenBounds = new Rectangle( new Point( 0, 0 ), source.ScreenSize );
            WhenActiveChannelChanged = source.ActiveConfigurationChanged;
            WhenUpdated = source.WhenUpdated;
        }


        /// <summary>
        /// Starts false, so a new status reports clean even though some defaults below are not
        /// zero.
        /// </summary>
        private bool _isDirty;
        private bool _isRunning;
        /// <summary>
        /// Set to the current UTC time when the instance is constructed.
        /// </summary>
        private DateTime _whenUpdated = DateTime.UtcNow;
        private string? _lastErrorMessage;
        private DateTime _lastErrorTime = DateTime.MinValue;

        private PlayedContent? _lastContentPlayed;
        private string? _activeChannelId;
        /// <summary>
        /// Starts at DateTime.MinValue, as _lastErrorTime does.
        /// </summary>
        private DateTime _whenActiveChannelChanged = DateTime.MinValue;
        private Rectangle _screenBounds;
        /// <summary>
        /// Never null: it is initialised here and replaced only by non-null values in the setter.
        /// </summary>
        private SerializableDictionary<string, SerializableDictionary<Guid, SerializableDictionary<string, string>>> _persistedVariables = new( );

        /// <summary>
        /// Guards every field above. Assign also takes the source instance's lock, through its
        /// getters and while cloning.
        /// </summary>
        private readonly object _lock = new( );
    }
}
