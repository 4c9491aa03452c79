/*
 * Holds one profile's player settings and tracks which of them have changed: ticker speed, hot
 * spots, access code, desktop and chrome flags, TV player type, debug listener, window bounds and
 * state, channel override and profile name. Every property setter takes the shared _lock and
 * compares the new value with the stored one. Only on a real change does it record the property's
 * name as dirty in the PropertySet built over this instance. Clean, the dirty queries, State and
 * DirtyState reach that same PropertySet under the lock. Assign copies another instance through
 * the setters, so only the properties that differ become dirty. AssignAndInheritDirty then also
 * hands over the source's own dirty names.
 */
using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
namespace ContentManager.DataModel
{
	/// <summary>
	/// Represents settings specific to an SoC device.
	/// </summary>
	///	<seealso cref="PlatformFeaturesDescription"/>
	/// <seealso cref="PlatformFeatures"/>
	[ Serializable( ) ]
	public class ProfileSettings :
		IPropertySet
	{
		/// <summary>
		/// The property set is created over this instance first; field initializers have already
		/// created _lock and the other defaults. The default hot spot is written straight to
		/// _hotSpots, not through the property, so building it never calls SetDirty.
		/// </summary>
		public ProfileSettings( )
		{
			_properties = new( this );
			_hotSpots =
			[
				new( )
				{
					// One sequence holding a single rectangle built from (0, 0, 50, 50). Its
					// script is the exact form that IsConfigurationDialogHotSpot recognises.
					Spots = [ new PlayerHotSpotRectangle( 0, 0, 50, 50 ) ],
					Script = ShowConfigurationDialogScript
				}
			];
		}

		public bool IsDirty( )
		{
			lock ( _lock )
			{
				return _properties.IsDirty( );
			}
		}

		public bool IsDirty( string propertyName )
		{
			lock ( _lock )
			{
				return _properties.IsDirty( propertyName );
			}
		}

		/// <summary>
		/// Called from setters that already hold _lock. The lock is re-entrant on the same thread,
		/// so taking it again here does not block.
		/// </summary>
		private void SetDirty( string propertyName )
		{
			lock ( _lock )
			{
				_properties.SetDirty( propertyName );
			}
		}

		/// <summary>
		/// Clears the Dirty flag for all properties.
		/// </summary>
		public void Clean( )
		{
			lock ( _lock )
			{
				_properties.Clean( );
			}
		}

		/// <summary>
		/// Private, but AssignAndInheritDirty calls it on the source instance, which C# allows
		/// because both objects are ProfileSettings.
		/// </summary>
		private IEnumerable<string> DirtyPropertyNames( )
		{
			lock ( _lock )
			{
				return _properties.DirtyPropertyNames( );
			}
		}

		/// <summary>
		/// Unlike the dirty and state queries, these two lookups and the Value and SetValue
		/// accessors reach the property set without taking _lock.
		/// </summary>
		public bool TryGetPropertyByName( string propertyName, out PropertyInfo? result )
		{
			return _properties.TryGetPropertyByName( propertyName, out result );
		}

		public PropertyInfo? PropertyByName( string propertyName )
		{
			return _properties.PropertyByName( propertyName );
		}

		/// <summary>
		/// Returns an enumerable for all properties of the object, represented
		/// as key-value pairs. For each item, the key is the property name; the value is
		/// the object's value of that property.
		/// </summary>
		public IEnumerable<KeyValuePair<string, object?>> State( )
		{
			lock ( _lock )
			{
				return _properties.State( );
			}
		}

		/// <summary>
		/// Returns an enumerable for all Dirty properties of the object, represented
		/// as key-value pairs. For each item, the key is the property name; the value is
		/// the object's value of that property.
		/// </summary>
		public IEnumerable<KeyValuePair<string, object?>> DirtyState( )
		{
			lock ( _lock )
			{
				return _properties.DirtyState( );
			}
		}

		public object? Value( PropertyInfo propertyInfo )
		{
			return _properties.Value( propertyInfo );
		}

		public void SetValue( PropertyInfo propertyInfo, object? value )
		{
			_properties.SetValue( propertyInfo, value );
		}

		#region Ticker Properties

		/// <summary>
		/// Inclusive bounds that the TickerSpeed setter clamps to.
		/// </summary>
		public const int MinimumTickerSpeed = 50;
        public const int MaximumTickerSpeed = 1000;
        public const int MinimumTickerPerformance = 0;
        public const int MaximumTickerPerformance = 100;

        /// <summary>
        /// Starts at 250, inside the 50 to 1000 range.
        /// </summary>
        private int _tickerSpeed = 250;
        public int TickerSpeed
        {
            get
            {
                lock ( _lock )
                    return _tickerSpeed;
            }
            set
            {
                // Clamping happens before the comparison, so out-of-range input is stored as the
                // nearest bound: 20 becomes 50 and 5000 becomes 1000. If the clamped value equals
                // the current one, nothing is marked dirty. For example, setting 20 when 50 is
                // already stored changes nothing.
                if ( value < MinimumTickerSpeed )
                    value = MinimumTickerSpeed;
                else if ( value > MaximumTickerSpeed )
                    value = MaximumTickerSpeed;

                lock ( _lock )
                {
                    if ( _tickerSpeed != value )
                    {
                        _tickerSpeed = value;
                        this.SetDirty( nameof( TickerSpeed ) );
                    }
                }
            }
        }

        #endregion Ticker Properties

        #region HotSpots

        /// <summary>
        /// The getter hands out the stored array itself, and the setter keeps the caller's array.
        /// Assign builds a cloned array so that two instances do not share one.
        /// </summary>
        public PlayerHotSpotSequence[]? HotSpots
        {
            get
            {
                lock ( _lock )
                    return _hotSpots;
            }
            set
            {
                lock ( _lock )
                {
                    // Setting null marks dirty only if hot spots were present. A non-null array
                    // marks dirty when none were stored, or when SequenceEqual, using each
                    // element's Equals, finds a different length or a differing element.
                    if ( value == null )
                    {
                        if ( _hotSpots != null )
                        {
                            _hotSpots = null;
                            this.SetDirty( nameof( HotSpots ) );
                        }
                    }
                    else if ( _hotSpots == null || !value.SequenceEqual( _hotSpots ) )
                    {
                        _hotSpots = value;
                        this.SetDirty( nameof( HotSpots ) );
                    }
                }
            }
        }
        private PlayerHotSpotSequence[]? _hotSpots;

        public const string ShowConfigurationDialogScript = "Player.ShowConfigurationDialog();";

        /// <summary>
        /// True only for a non-null script that matches the constant after trimming, ignoring case
        /// under the current culture. For example, "  player.showconfigurationdialog(); " matches,
        /// while a script with any further statements does not.
        /// </summary>
        public static bool IsConfigurationDialogHotSpot( PlayerHotSpotSequence hs ) =>
            hs.Script != null &&
            string.Equals( hs.Script.Trim( ), ShowConfigurationDialogScript, StringComparison.CurrentCultureIgnoreCase );

        #endregion HotSpots

        #region AccessCode

        public string? AccessCode
        {
            get
            {
                lock ( _lock )
                    return _accessCode;
            }
            set
            {
                lock ( _lock )
                {
                    // String inequality compares by value, ordinally, so null and an empty string
                    // count as different and mark the property dirty.
                    if ( _accessCode != value )
                    {
                        _accessCode = value;
                        this.SetDirty( nameof( AccessCode ) );
                    }
                }
            }
        }
        private string? _accessCode;

        #endregion AccessCode

        #region ShowChrome

        public bool IsPrincipalApplicationOnDefaultDesktop
        {
            get
            {
                lock ( _lock )
                    return _isPrincipalApplicationOnDefaultDesktop;
            }
            set
            {
                lock ( _lock )
                {
                    // Same pattern as every setter here: compare under the lock, then assign and
                    // mark dirty only on a real change.
                    if ( _isPrincipalApplicationOnDefaultDesktop != value )
                    {
                        _isPrincipalApplicationOnDefaultDesktop = value;
                        this.SetDirty( nameof( IsPrincipalApplicationOnDefaultDesktop ) );
                    }
                }
            }
        }
        /// <summary>
        /// Defaults to true, unlike the other boolean settings, which start false.
        /// </summary>
        private bool _isPrincipalApplicationOnDefaultDesktop = true;

        public bool ShowChrome
        {
            get
            {
                lock ( _lock )
                    return _showChrome;
            }
            set
            {
                lock ( _lock )
                {
                    if ( _showChrome != value )
                    {
                        _showChrome = value;
                        this.SetDirty( nameof( ShowChrome ) );
                    }
                }
            }
        }
        private bool _showChrome;

        #endregion ShowChrome

        #region ShowChromeCloseButton

        public bool ShowChromeCloseButton
        {
            get
            {
                lock ( _lock )
                    return _showChromeCloseButton;
            }
            set
            {
                lock ( _lock )
                {
                    if ( _showChromeCloseButton != value )
                    {
                        _showChromeCloseButton = value;
                        this.SetDirty( nameof( ShowChromeCloseButton ) );
                    }
                }
            }
        }
        private bool _showChromeCloseButton;

        #endregion ShowChromeCloseButton

        #region TvPlayerType

        public TvPlayerType TvPlayerType
        {
            get
            {
                lock ( _lock )
                    return _tvPlayerType;
            }
            set
            {
                lock ( _lock )
                {
                    if ( _tvPlayerType != value )
                    {
                        _tvPlayerType = value;
                        this.SetDirty( nameof( TvPlayerType ) );
                    }
                }
            }
        }
        private TvPlayerType _tvPlayerType;

        #endregion TvPlayerType

        #region UseDebugListener

        public bool UseDebugListener
        {
            get
            {
                lock ( _lock )
                    return _useDebugListener;
            }
            set
            {
                lock ( _lock )
                {
                    if ( _useDebugListener != value )
                    {
                        _useDebugListener = value;
                        this.SetDirty( nameof( UseDebugListener ) );
                    }
                }
            }
        }
        private bool _useDebugListener;

        #endregion UseDebugListener

        #region PlayerBounds

        public Rectangle PlayerBounds
        {
            get
            {
                lock ( _lock )
                    return _playerBounds;
            }
            set
            {
                lock ( _lock )
                {
                    // Rectangle inequality compares X, Y, Width and Height, so a move alone or a
                    // resize alone marks dirty.
                    if ( _playerBounds != value )
                    {
                        _playerBounds = value;
                        this.SetDirty( nameof( PlayerBounds ) );
                    }
                }
            }
        }

        /// <summary>
		/// Backing-store for PlayerBounds.
		/// </summary>
		private Rectangle _playerBounds = new Rectangle( 0, 0, 292, 273 );

		#endregion PlayerBounds

		#region PlayerWindowState

		public WindowState PlayerWindowState
        {
            get
            {
                lock ( _lock )
                    return _playerWindowState;
            }
            set
            {
                lock ( _lock )
                {
                    if ( _playerWindowState != value )
                    {
                        _playerWindowState = value;
                        this.SetDirty( nameof( PlayerWindowState ) );
                    }
                }
            }
        }
        private WindowState _playerWindowState;

        #endregion PlayerWindowState

        #region ChannelOverride

        public ChannelOverride? ChannelOverride
		{
			get
			{
				lock ( _lock )
					return _channelOverride;
			}
			set
			{
				lock ( _lock )
				{
					// The override is replaced and marked dirty only when the comparison finds the
					// old and new values different. An equal replacement keeps the existing
					// instance.
					if ( !ChannelOverride.Equals( _channelOverride, value ) )
					{
						_channelOverride = value;
						this.SetDirty( nameof( ChannelOverride ) );
					}
				}
			}
		}
		private ChannelOverride? _channelOverride;

		#endregion ChannelOverride

		/// <summary>
		/// The display name associated with the profile.
		/// </summary>
		public string? ProfileName
		{
			get
			{
				lock ( _lock )
					return _profileName;
			}
			set
			{
				lock ( _lock )
				{
					if ( value != _profileName )
					{
						_profileName = value;
						this.SetDirty( nameof( ProfileName ) );
					}
				}
			}
		}
		private string? _profileName;

		/// <summary>
		/// Returns at once when copying onto itself. Every value goes through this instance's
		/// setters, so TickerSpeed is clamped again and only properties whose values differ become
		/// dirty. Properties that already match keep their current dirty state. Source values are
		/// read one getter at a time, each under the source's own lock.
		/// </summary>
		public virtual void Assign( ProfileSettings source )
		{
			if ( this == source )
				return;

			this.AccessCode = source.AccessCode;
			// The override is cloned. If Clone returns anything that is not a ChannelOverride, the
			// as cast yields null and the target's override is cleared.
			this.ChannelOverride =
				source.ChannelOverride?.Clone() as ChannelOverride;
			if ( source.HotSpots == null )
				this.HotSpots = null;
			else
			{
				// Each sequence is cloned into a new array, so later changes to the source's hot
				// spots do not reach this instance. The new array still passes through the
				// HotSpots setter, which marks dirty only if SequenceEqual sees a difference.
				var hsArray = new PlayerHotSpotSequence[ source.HotSpots.Length ];
				for ( var index = 0; index < hsArray.Length; index++ )
					hsArray[ index ] = ( PlayerHotSpotSequence ) source.HotSpots[ index ].Clone( );
				this.HotSpots = hsArray;
			}
			this.IsPrincipalApplicationOnDefaultDesktop = source.IsPrincipalApplicationOnDefaultDesktop;
			this.PlayerBounds = source.PlayerBounds;
			this.PlayerWindowState = source.PlayerWindowState;
			this.ProfileName = source.ProfileName;
			this.ShowChrome = source.ShowChrome;
			this.ShowChromeCloseButton = source.ShowChromeCloseButton;
			this.TickerSpeed = source.TickerSpeed;
			this.TvPlayerType = source.TvPlayerType;
			this.UseDebugListener = source.UseDebugListener;
		}

		/// <summary>
		/// The source's dirty names are read first. Assign then marks whatever differs, and finally
		/// the names are handed to the property set's AssignDirty under this instance's lock. If
		/// source is this instance, Assign does nothing and the instance's own dirty names are
		/// passed back in.
		/// </summary>
		public void AssignAndInheritDirty( ProfileSettings source )
		{
			var dirtyProperyNames = source.DirtyPropertyNames( );

			this.Assign( source );
			lock ( _lock )
			{
				_properties.AssignDirty( dirtyProperyNames );
			}
		}

		/// <summary>
		/// Created in the constructor over this instance. It holds the dirty-tracking state and
		/// serves the reflection lookups and value accessors above.
		/// </summary>
		private readonly PropertySet _properties;
		/// <summary>
		/// Guards every backing field and the property-set calls that lock; setters re-enter it
		/// through SetDirty.
		/// </summary>
		private readonly object _lock = new( );
	}
}
