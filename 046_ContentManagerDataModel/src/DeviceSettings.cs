/*
 * DeviceSettings holds one device's configuration as a set of properties that are each guarded by
 * one shared lock and tracked for changes. Every setter first normalizes its input (clamping a
 * number, turning empty into a default or into null), then compares it with the stored value. Only
 * a real change is written and recorded by name in the PropertySet that the constructor builds
 * around this instance, so the dirty set lists exactly the properties whose values changed.
 * TimeSpan values reach XML as tick counts, and a legacy single display ID is folded into the
 * DisplayIds array on load. Assign copies another instance through the same setters, and
 * AssignAndInheritDirty then replaces this instance's dirty set with the source's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	/// <summary>
	/// A settings object whose fields share _lock and whose change tracking lives in _properties.
	/// Field initializers write the backing fields directly, so default values never pass through
	/// SetDirty and a new instance starts with nothing marked dirty.
	/// </summary>
	[Serializable]
	public class DeviceSettings: IPropertySet
	{
		#region Lifetime

		/// <summary>
		/// The PropertySet is given this instance and is the only store of dirty flags. Field
		/// initializers, including _lock, run before this body, and none of them calls SetDirty, so
		/// _properties being null until this line is never reached. When XmlSerializer fills an
		/// instance it uses this constructor and then the public setters, so each value read that
		/// differs from its default is marked dirty.
		/// </summary>
		public DeviceSettings()
		{
			_properties = new PropertySet(this);
		}

		#endregion

		#region IPropertySet members

		public bool IsDirty()
		{
			lock(_lock)
			{
				return _properties.IsDirty();
			}
		}

		public bool IsDirty(string propertyName)
		{
			lock (_lock)
			{
				return _properties.IsDirty(propertyName);
			}
		}

		/// <summary>
		/// Called from setters that already hold _lock. C# lock is re-entrant for the owning
		/// thread, so taking it again here does not block.
		/// </summary>
		private void SetDirty(string propertyName)
		{
			lock (_lock)
			{
				_properties.SetDirty(propertyName);
			}
		}

		public void Clean()
		{
			lock(_lock)
			{
				_properties.Clean();
			}
		}

		private IEnumerable<string> DirtyPropertyNames()
		{
			lock (_lock)
			{
				return _properties.DirtyPropertyNames();
			}
		}


		public bool TryGetPropertyByName(string propertyName, out PropertyInfo result)
		{
			return _properties.TryGetPropertyByName(propertyName, out result);
		}


		public PropertyInfo PropertyByName(string propertyName)
		{
			return _properties.PropertyByName(propertyName);
		}


		public IEnumerable<KeyValuePair<string, object>> State()
		{
			lock(_lock)
			{
				return _properties.State();
			}
		}


		public IEnumerable<KeyValuePair<string, object>> DirtyState()
		{
			lock (_lock)
			{
				return _properties.DirtyState();
			}
		}


		public object Value(PropertyInfo propertyInfo)
		{
			return _properties.Value(propertyInfo);
		}


		public void SetValue(PropertyInfo propertyInfo, object value)
		{
			_properties.SetValue(propertyInfo, value);
		}

		#endregion

		#region Machine type and hardware management

		/// <summary>
		/// The pattern used by every scalar property in this class: the getter reads under _lock,
		/// and the setter writes and calls SetDirty with the property's own name only when the new
		/// value differs. Assigning the current value again leaves the dirty set unchanged.
		/// </summary>
		public MachineDisplayType DisplayType
		{
			get
			{
				lock (_lock)
				{
					return _displayType;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_displayType != value)
					{
						_displayType = value;
						SetDirty("DisplayType");
					}
				}
			}
		}
		private MachineDisplayType _displayType;


		public string DisplayPort
		{
			get
			{
				lock (_lock)
				{
					return _displayPort;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_displayPort != value)
					{
						_displayPort = value;
						SetDirty("DisplayPort");
					}
				}
			}
		}
		private string _displayPort;

		/// <summary>
		/// This exists merely to make migration/serialization work smoothly. It shouldn't appear anywhere else.
		/// </summary>
		[PropertySetIgnore]
		public virtual bool HasMigratedDisplayId
		{
			// This auto-property is neither locked nor dirty-tracked. The DisplayIds setter sets
			// it to true, and it stays true afterwards, which is what makes the legacy DisplayId
			// setter ignore its input.
			get;
			set;
		}


		/// <summary>
		/// The XmlElement name maps this property to the old single-ID element. Because the getter
		/// returns 0 under every state, a serialized instance writes DisplayId as 0 and carries the
		/// real IDs only in DisplayIds.
		/// </summary>
		[XmlElement("DisplayId")]
		[PropertySetIgnore]
		public uint SerializableLegacyDisplayId
		{
			get
			{
				// This legacy property only permits old settings, which had a single display ID, to be read in.
				lock(_lock)
				{
					return 0;
				}
			}
			set
			{
				lock (_lock)
				{
					// If the HasMigratedDisplayId property hasn't been set, this value has just been deserialized
					// from a legacy file, so it becomes the single entry of the new collection property.
					if(!HasMigratedDisplayId)
					{
						// This goes through the DisplayIds setter, which also sets
						// HasMigratedDisplayId to true. A legacy value of 5, for example, becomes
						// { 5 }, and any later DisplayId value is then dropped. The guard only
						// works if HasMigratedDisplayId has been read before this element.
						DisplayIds = new [] { value };
					}
				}
			}
		}


		/// <summary>
		/// Never null after construction: the field starts as { 0 }, and the setter turns null or
		/// empty input into { 0 } before storing it. The getter returns the stored array itself,
		/// not a copy.
		/// </summary>
		public uint[] DisplayIds
		{
			get
			{
				lock(_lock)
				{
					return _displayIds;
				}
			}
			set
			{
				lock(_lock)
				{
					// If the value is null or empty, use the global display device.
					uint[] newValue = value == null || !value.Any() ? new uint[] { 0u } : value;

					lock (_lock)
					{
						// newValue always has at least one element, so SetArrayValue never takes
						// its clear-to-null branch for this property. Setting null while the
						// stored value is already { 0 } compares equal, so nothing is marked
						// dirty.
						SetArrayValue(newValue, ref _displayIds, "DisplayIds");
						// The flag is raised even when SetArrayValue reports no change. Any
						// assignment to DisplayIds therefore blocks later legacy DisplayId input.
						HasMigratedDisplayId = true;
					}
				}
			}
		}
		/// <summary>
		/// A new uint[1] is zero-filled, so the default is the single ID 0, the same value the
		/// setter substitutes for empty input.
		/// </summary>
		private uint[] _displayIds = new uint[1];


		public bool IsDisplayPowerManaged
		{
			get
			{
				lock (_lock)
				{
					return _isDisplayPowerManaged;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_isDisplayPowerManaged != value)
					{
						_isDisplayPowerManaged = value;
						SetDirty("IsDisplayPowerManaged");
					}
				}
			}
		}
		private bool _isDisplayPowerManaged;


		public DateTime DisplayPowerOffTime
		{
			get
			{
				lock (_lock)
				{
					return _displayPowerOffTime;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_displayPowerOffTime != value)
					{
						_displayPowerOffTime = value;
						SetDirty("DisplayPowerOffTime");
					}
				}
			}
		}
		/// <summary>
		/// DateTime.MinValue is the default for this and for the other time-of-day properties that
		/// start unset (power on, reboot, player restart).
		/// </summary>
		private DateTime _displayPowerOffTime = DateTime.MinValue;


		public DateTime DisplayPowerOnTime
		{
			get
			{
				lock (_lock)
				{
					return _displayPowerOnTime;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_displayPowerOnTime != value)
					{
						_displayPowerOnTime = value;
						SetDirty("DisplayPowerOnTime");
					}
				}
			}
		}
		private DateTime _displayPowerOnTime = DateTime.MinValue;


		public bool IsDisplayAdjustedOnPowerOn
		{
			get
			{
				lock (_lock)
				{
					return _isDisplayAdjustedOnPowerOn;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_isDisplayAdjustedOnPowerOn != value)
					{
						_isDisplayAdjustedOnPowerOn = value;
						SetDirty("IsDisplayAdjustedOnPowerOn");
					}
				}
			}
		}
		private bool _isDisplayAdjustedOnPowerOn;


		public string MonitorVideoInput
		{
			get
			{
				lock (_lock)
				{
					return _monitorVideoInput;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_monitorVideoInput != value)
					{
						_monitorVideoInput = value;
						SetDirty("MonitorVideoInput");
					}
				}
			}
		}
		private string _monitorVideoInput;


		public bool IsKeyboardWedgePresent
		{
			get
			{
				lock (_lock)
				{
					return _isKeyboardWedgePresent;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_isKeyboardWedgePresent != value)
					{
						_isKeyboardWedgePresent = value;
						SetDirty("IsKeyboardWedgePresent");
					}
				}
			}
		}
		private bool _isKeyboardWedgePresent;


		public bool IsKeyboardWedgeLogged
		{
			get
			{
				lock (_lock)
				{
					return _isKeyboardWedgeLogged;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_isKeyboardWedgeLogged != value)
					{
						_isKeyboardWedgeLogged = value;
						SetDirty("IsKeyboardWedgeLogged");
					}
				}
			}
		}
		private bool _isKeyboardWedgeLogged;


		public bool WantReboot
		{
			get
			{
				lock (_lock)
				{
					return _wantReboot;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_wantReboot != value)
					{
						_wantReboot = value;
						SetDirty("WantReboot");
					}
				}
			}
		}
		private bool _wantReboot;


		public DateTime RebootTime
		{
			get
			{
				lock (_lock)
				{
					return _rebootTime;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_rebootTime != value)
					{
						_rebootTime = value;
						SetDirty("RebootTime");
					}
				}
			}
		}
		private DateTime _rebootTime = DateTime.MinValue;


		public bool WantPlayerRestart
		{
			get
			{
				lock (_lock)
				{
					return _wantPlayerRestart;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_wantPlayerRestart != value)
					{
						_wantPlayerRestart = value;
						SetDirty("WantPlayerRestart");
					}
				}
			}
		}
		private bool _wantPlayerRestart;


		public RecurringTimeType PlayerRestartRecurrenceType
		{
			get
			{
				lock (_lock)
				{
					return _playerRestartRecurrenceType;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_playerRestartRecurrenceType != value)
					{
						_playerRestartRecurrenceType = value;
						SetDirty("PlayerRestartRecurrenceType");
					}

				}
			}
		}
		private RecurringTimeType _playerRestartRecurrenceType;


		public DateTime PlayerRestartTime
		{
			get
			{
				lock (_lock)
				{
					return _playerRestartTime;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_playerRestartTime != value)
					{
						_playerRestartTime = value;
						SetDirty("PlayerRestartTime");
					}
				}
			}
		}
		private DateTime _playerRestartTime = DateTime.MinValue;


		/// <summary>
		/// XmlIgnore keeps the TimeSpan itself out of XML. The value is saved and restored through
		/// PlayerRestartIntervalTicks below.
		/// </summary>
		[XmlIgnore]
		public TimeSpan PlayerRestartInterval
		{
			get
			{
				lock (_lock)
				{
					return _playerRestartInterval;
				}
			}
			set
			{
				// The lower bound is applied before the lock and before the comparison. A value of
				// 0 or of 500 ms is stored as 1 second, so the interval can never be zero or
				// negative.
				TimeSpan MinInterval = TimeSpan.FromSeconds(1);
				if (value < MinInterval)
				{
					value = MinInterval;
				}

				lock (_lock)
				{
					if(_playerRestartInterval != value)
					{
						_playerRestartInterval = value;
						SetDirty("PlayerRestartInterval");
					}
				}
			}
		}
		/// <summary>
		/// The default of 12 hours applies whenever the ticks proxy receives 0 or a negative count
		/// from XML, because that setter ignores such input.
		/// </summary>
		private TimeSpan _playerRestartInterval = TimeSpan.FromHours(12);


		/// <summary>
		/// The XML form of PlayerRestartInterval. Reading takes _lock and then the inner getter
		/// takes it again on the same thread, which is allowed.
		/// </summary>
		[PropertySetIgnore]
		public long PlayerRestartIntervalTicks
		{
			get
			{
				lock (_lock)
				{
					return PlayerRestartInterval.Ticks;
				}
			}
			set
			{
				// Zero and negative tick counts leave the interval unchanged. Positive counts pass
				// through the interval setter, so 1 tick ends up as 1 second (10,000,000 ticks),
				// and 600,000,000 ticks become 60 seconds.
				if(value > 0)
				{
					PlayerRestartInterval = TimeSpan.FromTicks(value);
				}
			}
		}
		#endregion

		#region Volume

		public int VolumeLevel
		{
			get
			{
				lock (_lock)
				{
					return _volumeLevel;
				}
			}
			set
			{
				// Clamped into MinimumVolume..MaximumVolume before comparing. For example, 150 is
				// stored as 100 and -3 as 0, and setting 150 while 100 is stored marks nothing
				// dirty.
				value = MathUtil.Clamp(value, MinimumVolume, MaximumVolume);
				lock (_lock)
				{
					if (_volumeLevel != value)
					{
						_volumeLevel = value;
						SetDirty("VolumeLevel");
					}
				}
			}
		}
		/// <summary>
		/// Starts at MinimumVolume (0) because it has no initializer.
		/// </summary>
		private int _volumeLevel;


		public const int MinimumVolume = 0;
		public const int MaximumVolume = 100;

		#endregion

		#region Screenshot reporting

		public bool WantSendScreenshot
		{
			get
			{
				lock (_lock)
				{
					return _wantSendScreenshot;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_wantSendScreenshot != value)
					{
						_wantSendScreenshot = value;
						SetDirty("WantSendScreenshot");
					}
				}
			}
		}
		private bool _wantSendScreenshot;


		public bool IsScreenshotLogged
		{
			get
			{
				lock (_lock)
				{
					return _isScreenshotLogged;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_isScreenshotLogged != value)
					{
						_isScreenshotLogged = value;
						SetDirty("IsScreenshotLogged");
					}
				}
			}
		}
		private bool _isScreenshotLogged;


		[XmlIgnore]
		public TimeSpan ScreenshotInterval
		{
			get
			{
				lock (_lock)
				{
					return _screenshotInterval;
				}
			}
			set
			{
				TimeSpan MinInterval = TimeSpan.FromSeconds(1);
				if (value < MinInterval)
				{
					value = MinInterval;
				}

				lock (_lock)
				{
					if (_screenshotInterval != value)
					{
						_screenshotInterval = value;
						SetDirty("ScreenshotInterval");
					}
				}
			}
		}
		/// <summary>
		/// The same 1-second floor and XmlIgnore/ticks pairing as PlayerRestartInterval, with a
		/// default of 2 hours.
		/// </summary>
		private TimeSpan _screenshotInterval = TimeSpan.FromHours(2);


		[PropertySetIgnore]
		public long ScreenshotIntervalTicks
		{
			get
			{
				lock (_lock)
				{
					return ScreenshotInterval.Ticks;
				}
			}
			set
			{
				if(value > 0)
				{
					ScreenshotInterval = TimeSpan.FromTicks(value);
				}
			}
		}


		public int ScreenshotWidth
		{
			get
			{
				lock (_lock)
				{
					return _screenshotWidth;
				}
			}
			set
			{
				// Negative sizes become 0, so the width and height are never below zero. Zero
				// itself is accepted.
				if(value < 0)
				{
					value = 0;
				}

				lock (_lock)
				{
					if (_screenshotWidth != value)
					{
						_screenshotWidth = value;
						SetDirty("ScreenshotWidth");
					}
				}
			}
		}
		/// <summary>
		/// The default width is 200, while ScreenshotHeight starts at 0.
		/// </summary>
		private int _screenshotWidth = 200;


		public int ScreenshotHeight
		{
			get
			{
				lock (_lock)
				{
					return _screenshotHeight;
				}
			}
			set
			{
				if (value < 0)
				{
					value = 0;
				}

				lock (_lock)
				{
					if (_screenshotHeight != value)
					{
						_screenshotHeight = value;
						SetDirty("ScreenshotHeight");
					}
				}
			}
		}
		private int _screenshotHeight;
		#endregion

		#region Logging

		/// <summary>
		/// Used both as the initial value and as the replacement for null or empty input, so
		/// LogLevel is never null or empty.
		/// </summary>
		private const string DefaultLogLevel = "Warn";
		public string LogLevel
		{
			get { lock (_lock) { return _logLevel; } }
			set
			{
				if(String.IsNullOrEmpty(value)) {
					value = DefaultLogLevel;
				}
				lock (_lock)
				{
					// The comparison ignores case, so a case-only change counts as no change. With
					// "Warn" stored, setting "WARN" keeps "Warn" and marks nothing dirty.
					if (!String.Equals(_logLevel, value, StringComparison.InvariantCultureIgnoreCase))
					{
						_logLevel = value;
						SetDirty("LogLevel");
					}
				}
			}
		}
		private string _logLevel = DefaultLogLevel;


		/// <summary>
		/// The same rules as LogLevel: null or empty falls back to this default, and a case-only
		/// difference is not stored.
		/// </summary>
		private const string DefaultPreferredMqttConnectionType = "WebSocket";
		public string PreferredMqttConnectionType
		{
			get { lock (_lock) { return _preferredMqttConnectionType; } }
			set
			{
				if(String.IsNullOrEmpty(value)) {
					value = DefaultPreferredMqttConnectionType;
				}
				lock (_lock)
				{
					// Case-insensitive, so a case-only change keeps the stored spelling and marks
					// nothing dirty.
					if (!String.Equals(_preferredMqttConnectionType, value, StringComparison.InvariantCultureIgnoreCase))
					{
						_preferredMqttConnectionType = value;
						SetDirty("PreferredMqttConnectionType");
					}
				}
			}
		}
		private string _preferredMqttConnectionType = DefaultPreferredMqttConnectionType;


		public bool WantSendLogsToZalvatroCloud
		{
			get { lock (_lock) { return _wantSendLogsToZalvatroCloud; } }
			set
			{
				lock (_lock)
				{
					if (_wantSendLogsToZalvatroCloud != value)
					{
						_wantSendLogsToZalvatroCloud = value;
						SetDirty("WantSendLogsToZalvatroCloud");
					}
				}
			}
		}
		private bool _wantSendLogsToZalvatroCloud = true;


		/// <summary>
		/// XmlIgnore with a ticks proxy below. The setter floors values at 1 second, and the
		/// default is 15 minutes.
		/// </summary>
		[XmlIgnore]
		public TimeSpan SendLogsToZalvatroCloudInterval
		{
			get
			{
				lock (_lock)
				{
					return _sendLogsToZalvatroCloudInterval;
				}
			}
			set
			{
				TimeSpan MinInterval = TimeSpan.FromSeconds(1);
				if (value < MinInterval)
				{
					value = MinInterval;
				}

				lock (_lock)
				{
					if (_sendLogsToZalvatroCloudInterval != value)
					{
						_sendLogsToZalvatroCloudInterval = value;
						SetDirty("SendLogsToZalvatroCloudInterval");
					}
				}
			}
		}
		private TimeSpan _sendLogsToZalvatroCloudInterval = TimeSpan.FromMinutes(15);


		[PropertySetIgnore]
		public long SendLogsToZalvatroCloudIntervalTicks
		{
			get
			{
				lock (_lock)
				{
					return SendLogsToZalvatroCloudInterval.Ticks;
				}
			}
			set
			{
				// Only positive tick counts are forwarded, so a missing or zero value in XML keeps
				// the 15-minute default.
				if (value > 0)
				{
					SendLogsToZalvatroCloudInterval = TimeSpan.FromTicks(value);
				}
			}
		}
		#endregion

		#region Inactivity mode
		public bool IsScreenshotConcealed
		{
			get
			{
				lock (_lock)
				{
					return _isScreenshotConcealed;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_isScreenshotConcealed != value)
					{
						_isScreenshotConcealed = value;
						SetDirty("IsScreenshotConcealed");
					}
				}
			}
		}
		private bool _isScreenshotConcealed;
		#endregion

		#region Additional data reporting UI fields

		public bool WantSendLogs
		{
			get
			{
				lock (_lock)
				{
					return _wantSendLogs;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_wantSendLogs != value)
					{
						_wantSendLogs = value;
						SetDirty("WantSendLogs");
					}
				}
			}
		}
		private bool _wantSendLogs;


		public TimeWindow[] SendLogsTimeWindows
		{
			get
			{
				lock (_lock)
				{
					return _sendLogsTimeWindows;
				}
			}
			set
			{
				lock (_lock)
				{
					// Unlike DisplayIds, null or empty input is stored here as null through
					// SetArrayValue, so the getter can return null.
					SetArrayValue(value, ref _sendLogsTimeWindows, "SendLogsTimeWindows");
				}
			}
		}
		/// <summary>
		/// The default holds one window that runs from the start of the current day, as evaluated
		/// when the instance is constructed, to one hour after that.
		/// </summary>
		private TimeWindow[] _sendLogsTimeWindows = new[] { new TimeWindow { FromTime = DateTime.Today, ToTime = DateTime.Today + TimeSpan.FromHours(1) } };


		public bool WantSendStatus
		{
			get
			{
				lock (_lock)
				{
					return _wantSendStatus;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_wantSendStatus != value)
					{
						_wantSendStatus = value;
						SetDirty("WantSendStatus");
					}
				}
			}
		}
		private bool _wantSendStatus;


		/// <summary>
		/// The same XmlIgnore/ticks pairing as the other intervals, with a 1-second floor and a
		/// 30-minute default.
		/// </summary>
		[XmlIgnore]
		public TimeSpan SendStatusInterval
		{
			get
			{
				lock (_lock)
				{
					return _sendStatusInterval;
				}
			}
			set
			{
				TimeSpan MinInterval = TimeSpan.FromSeconds(1);
				if (value < MinInterval)
				{
					value = MinInterval;
				}

				lock (_lock)
				{
					if(_sendStatusInterval != value)
					{
						_sendStatusInterval = value;
						SetDirty("SendStatusInterval");
					}
				}
			}
		}
		private TimeSpan _sendStatusInterval = TimeSpan.FromMinutes(30);


		[PropertySetIgnore]
		public long SendStatusIntervalTicks
		{
			get
			{
				lock (_lock)
				{
					return SendStatusInterval.Ticks;
				}
			}
			set
			{
				if(value > 0)
				{
					SendStatusInterval = TimeSpan.FromTicks(value);
				}
			}
		}


		public double GestureHorizontalThreshold
		{
			get
			{
				lock (_lock)
				{
					return _gestureHorizontalThreshold;
				}
			}
			set
			{
				// Values below 1 become 1, so this threshold is at least 1. The vertical threshold
				// and both WindowsTouch drag thresholds use the same floor.
				if(value < 1)
				{
					value = 1;
				}

				lock (_lock)
				{
					if(_gestureHorizontalThreshold != value)
					{
						_gestureHorizontalThreshold = value;
						SetDirty("GestureHorizontalThreshold");
					}
				}
			}
		}
		private double _gestureHorizontalThreshold = 4;


		public double GestureVerticalThreshold
		{
			get
			{
				lock (_lock)
				{
					return _gestureVerticalThreshold;
				}
			}
			set
			{
				if(value < 1)
				{
					value = 1;
				}

				lock (_lock)
				{
					if (_gestureVerticalThreshold != value)
					{
						_gestureVerticalThreshold = value;
						SetDirty("GestureVerticalThreshold");
					}
				}
			}
		}
		private double _gestureVerticalThreshold = 4;


		public double GestureSwipeSpeedThreshold
		{
			get
			{
				lock (_lock)
				{
					return _gestureSwipeSpeedThreshold;
				}
			}
			set
			{
				// Speed thresholds only have to be non-negative. A value of -2 is stored as 0,
				// while a value between 0 and 1 is kept as is.
				if(value < 0)
				{
					value = 0;
				}

				lock (_lock)
				{
					if (_gestureSwipeSpeedThreshold != value)
					{
						_gestureSwipeSpeedThreshold = value;
						SetDirty("GestureSwipeSpeedThreshold");
					}
				}
			}
		}
		private double _gestureSwipeSpeedThreshold = 1;


		public bool UseWindowsTouch
		{
			get
			{
				lock (_lock)
				{
					return _useWindowsTouch;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_useWindowsTouch != value)
					{
						_useWindowsTouch = value;
						SetDirty("UseWindowsTouch");
					}
				}
			}
		}
		private bool _useWindowsTouch = true;


		public double WindowsTouchDragThresholdX
		{
			get
			{
				lock (_lock)
				{
					return _windowsTouchDragThresholdX;
				}
			}
			set
			{
				if(value < 1)
				{
					value = 1;
				}

				lock (_lock)
				{
					if (_windowsTouchDragThresholdX != value)
					{
						_windowsTouchDragThresholdX = value;
						SetDirty("WindowsTouchDragThresholdX");
					}
				}
			}
		}
		private double _windowsTouchDragThresholdX = 1;


		public double WindowsTouchDragThresholdY
		{
			get
			{
				lock (_lock)
				{
					return _windowsTouchDragThresholdY;
				}
			}
			set
			{
				if(value < 1)
				{
					value = 1;
				}

				lock (_lock)
				{
					if (_windowsTouchDragThresholdY != value)
					{
						_windowsTouchDragThresholdY = value;
						SetDirty("WindowsTouchDragThresholdY");
					}
				}
			}
		}
		private double _windowsTouchDragThresholdY = 1;


		public double WindowsTouchSwipeSpeedThreshold
		{
			get
			{
				lock (_lock)
				{
					return _windowsTouchSwipeSpeedThreshold;
				}
			}
			set
			{
				if(value < 0)
				{
					value = 0;
				}

				lock (_lock)
				{
					if (_windowsTouchSwipeSpeedThreshold != value)
					{
						_windowsTouchSwipeSpeedThreshold = value;
						SetDirty("WindowsTouchSwipeSpeedThreshold");
					}
				}
			}
		}
		private double _windowsTouchSwipeSpeedThreshold = 1;


		#endregion

		#region ZALVATRO Cloud

		public bool IsShareManaged
		{
			get
			{
				lock (_lock)
				{
					return _isShareManaged;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_isShareManaged != value)
					{
						_isShareManaged = value;
						SetDirty("IsShareManaged");
					}
				}
			}
		}
		private bool _isShareManaged;


		public bool HasMigrated53
		{
			get
			{
				lock (_lock)
				{
					return _hasMigrated53;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_hasMigrated53 != value)
					{
						_hasMigrated53 = value;
						SetDirty("HasMigrated53");
					}
				}
			}
		}
		private bool _hasMigrated53;


		public bool IsUnsupportedContentRefreshed
		{
			get
			{
				lock (_lock)
				{
					return _isUnsupportedContentRefreshed;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_isUnsupportedContentRefreshed != value)
					{
						_isUnsupportedContentRefreshed = value;
						SetDirty("IsUnsupportedContentRefreshed");
					}
				}
			}
		}
		private bool _isUnsupportedContentRefreshed = true;


		/// <summary>
		/// Unlike the other intervals, this setter applies no lower bound, and the default is 10
		/// seconds.
		/// </summary>
		[XmlIgnore]
		public TimeSpan PlayerHeartbeatInterval
		{
			get
			{
				return _playerHeartbeatInterval;
			}
			set
			{
				lock (_lock)
				{
					if (_playerHeartbeatInterval != value)
					{
						_playerHeartbeatInterval = value;
						SetDirty("PlayerHeartbeatInterval");
					}
				}
			}
		}
		private TimeSpan _playerHeartbeatInterval = TimeSpan.FromSeconds(10);


		[PropertySetIgnore]
		public long PlayerHeartbeatIntervalTicks
		{
			get
			{
				return PlayerHeartbeatInterval.Ticks;
			}
			set
			{
				// Every tick count is forwarded, including 0 and negative values. These are stored
				// unchanged because the interval setter has no floor.
				PlayerHeartbeatInterval = TimeSpan.FromTicks(value);
			}
		}


		public bool UseZalvatroServices
		{
			get
			{
				lock (_lock)
				{
					return _useZalvatroServices;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_useZalvatroServices != value)
					{
						_useZalvatroServices = value;
						SetDirty("UseZalvatroServices");
					}
				}
			}
		}
		private bool _useZalvatroServices;


		public SftpConnectionProperties ZalvatroServicesConnectionProperties
		{
			get
			{
				lock (_lock)
				{
					return _zalvatroServicesConnectionProperties;
				}
			}
			set
			{
				lock (_lock)
				{
					// Equality is decided by SftpConnectionPropertiesComparer.Default rather than
					// by reference. When it reports a match, the stored instance is kept and the
					// incoming one is discarded.
					if (!SftpConnectionPropertiesComparer.Default.Equals(_zalvatroServicesConnectionProperties, value))
					{
						_zalvatroServicesConnectionProperties = value;
						SetDirty("ZalvatroServicesConnectionProperties");
					}
				}
			}
		}
		/// <summary>
		/// Null until assigned. The proxy and software-update connection properties follow the same
		/// pattern.
		/// </summary>
		private SftpConnectionProperties _zalvatroServicesConnectionProperties;


		public double IotKeepAliveSeconds
		{
			get
			{
				lock (_lock)
				{
					return _iotKeepAliveSeconds;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_iotKeepAliveSeconds != value)
					{
						_iotKeepAliveSeconds = value;
						SetDirty("IotKeepAliveSeconds");
					}
				}
			}
		}
		private double _iotKeepAliveSeconds = 15;


		public string ZalvatroCloudApiBaseUrl
		{
			get
			{
				lock (_lock)
				{
					return _zalvatroCloudApiBaseUrl;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_zalvatroCloudApiBaseUrl != value)
					{
						_zalvatroCloudApiBaseUrl = value;
						SetDirty("ZalvatroCloudApiBaseUrl");
					}
				}
			}
		}
		private string _zalvatroCloudApiBaseUrl;


		public string ZalvatroCloudSoftwareUpdateUrl
		{
			get
			{
				lock (_lock)
				{
					return _zalvatroCloudSoftwareUpdateUrl;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_zalvatroCloudSoftwareUpdateUrl != value)
					{
						_zalvatroCloudSoftwareUpdateUrl = value;
						SetDirty("ZalvatroCloudSoftwareUpdateUrl");
					}
				}
			}
		}
		private string _zalvatroCloudSoftwareUpdateUrl;


		public string[] ZalvatroCloudHosts
		{
			get
			{
				lock (_lock)
				{
					return _zalvatroCloudHosts;
				}
			}
			set
			{
				lock (_lock)
				{
					// An empty array is stored as null, so a cleared host list reads back as null,
					// not as an empty array.
					SetArrayValue(value, ref _zalvatroCloudHosts, "ZalvatroCloudHosts");
				}
			}
		}
		private string[] _zalvatroCloudHosts;


		public string ZalvatroCloudChannelId
		{
			get
			{
				lock (_lock)
				{
					return _zalvatroCloudChannelId;
				}
			}
			set
			{
				lock (_lock)
				{
					// Empty and null are stored the same way, as null, so that UseZalvatroCloud and
					// the comparisons below see a single "no channel" value.
					if(string.IsNullOrEmpty(value))
					{
						value = null;
					}
					// Moving between a null channel ID and a non-empty one turns UseZalvatroCloud
					// on or off, so that derived property is marked dirty as well. A change from
					// one non-empty ID to another leaves UseZalvatroCloud as it was and does not
					// mark it.
					if ((value == null && _zalvatroCloudChannelId != null)
							|| (value != null && string.IsNullOrEmpty(_zalvatroCloudChannelId)))
					{
						SetDirty("UseZalvatroCloud");
					}
					// Worked case: with null stored, setting "" turns it into null, neither branch
					// above fires and nothing is marked. With "a" stored, setting "b" marks only
					// ZalvatroCloudChannelId.
					if (_zalvatroCloudChannelId != value)
					{
						_zalvatroCloudChannelId = value;
						SetDirty("ZalvatroCloudChannelId");
					}
				}
			}
		}
		private string _zalvatroCloudChannelId;


		public string ZalvatroCloudChannelName
		{
			get
			{
				lock (_lock)
				{
					return _zalvatroCloudChannelName;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_zalvatroCloudChannelName != value)
					{
						_zalvatroCloudChannelName = value;
						SetDirty("ZalvatroCloudChannelName");
					}
				}
			}
		}
		private string _zalvatroCloudChannelName;


		public string ZalvatroCloudChannelVersion
		{
			get
			{
				lock (_lock)
				{
					return _zalvatroCloudChannelVersion;
				}
			}
			set
			{
				lock (_lock)
				{
					if(string.IsNullOrEmpty(value))
					{
						// The same empty-to-null rule as the channel ID, so "" and null are one
						// stored value here as well.
						value = null;
					}
					if (_zalvatroCloudChannelVersion != value)
					{
						_zalvatroCloudChannelVersion = value;
						SetDirty("ZalvatroCloudChannelVersion");
					}
				}
			}
		}
		private string _zalvatroCloudChannelVersion;


		public bool ZalvatroCloudUseLatestChannel
		{
			get
			{
				lock (_lock)
				{
					return _zalvatroCloudUseLatestChannel;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_zalvatroCloudUseLatestChannel != value)
					{
						_zalvatroCloudUseLatestChannel = value;
						SetDirty("ZalvatroCloudUseLatestChannel");
					}
				}
			}
		}
		private bool _zalvatroCloudUseLatestChannel = true;


		[XmlIgnore]
		public bool UseZalvatroCloud
		{
			get
			{
				lock (_lock)
				{
					// This is derived from the channel ID and has no field of its own, which is
					// why it is XmlIgnore and is restored only through ZalvatroCloudChannelId.
					return !string.IsNullOrEmpty(ZalvatroCloudChannelId);
				}
			}
			set
			{
				lock (_lock)
				{
					// Setting this to true while no channel ID is stored changes nothing readable,
					// because the getter depends only on ZalvatroCloudChannelId. Only the dirty
					// flag records the request.
					if(UseZalvatroCloud != value) {
						if(!value)
						{
							// Clearing the ID through its own setter also marks both
							// UseZalvatroCloud and ZalvatroCloudChannelId dirty. Version and type
							// are then cleared, so a disabled cloud leaves none of the three
							// channel fields set.
							ZalvatroCloudChannelId = null;
							ZalvatroCloudChannelVersion = null;
							ZalvatroCloudChannelType = null;
						}
						SetDirty("UseZalvatroCloud");
					}
				}
			}
		}


		public bool IsZalvatroCloudPlaylogEnabled
		{
			get
			{
				lock (_lock)
				{
					return _isZalvatroCloudPlaylogEnabled;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_isZalvatroCloudPlaylogEnabled != value)
					{
						_isZalvatroCloudPlaylogEnabled = value;
						SetDirty("IsZalvatroCloudPlaylogEnabled");
					}
				}
			}
		}
		private bool _isZalvatroCloudPlaylogEnabled;


		public string ZalvatroCloudChannelType
		{
			get
			{
				lock (_lock)
				{
					return _zalvatroCloudChannelType;
				}
			}
			set
			{
				lock (_lock)
				{
					// Unlike the channel ID and version, no normalization is done here: "" and
					// null are stored as different values and count as a change.
					if (_zalvatroCloudChannelType != value)
					{
						_zalvatroCloudChannelType = value;
						SetDirty("ZalvatroCloudChannelType");
					}
				}
			}
		}
		private string _zalvatroCloudChannelType;


		public bool CheckZalvatroCloudLabels
		{
			get
			{
				lock (_lock)
				{
					return _checkZalvatroCloudLabels;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_checkZalvatroCloudLabels != value)
					{
						_checkZalvatroCloudLabels = value;
						SetDirty("CheckZalvatroCloudLabels");
					}
				}
			}
		}
		private bool _checkZalvatroCloudLabels;

		#endregion

		#region Proxy

		public bool UseProxy
		{
			get
			{
				lock (_lock)
				{
					return _useProxy;
				}
			}
			set
			{
				lock (_lock)
				{
					if(_useProxy != value)
					{
						_useProxy = value;
						SetDirty("UseProxy");
					}
				}
			}
		}
		private bool _useProxy;


		public SftpConnectionProperties ProxyConnectionProperties
		{
			get
			{
				lock (_lock)
				{
					return _proxyConnectionProperties;
				}
			}
			set
			{
				lock (_lock)
				{
					if (!SftpConnectionPropertiesComparer.Default.Equals(_proxyConnectionProperties, value))
					{
						_proxyConnectionProperties = value;
						SetDirty("ProxyConnectionProperties");
					}
				}
			}
		}
		private SftpConnectionProperties _proxyConnectionProperties;


		public string[] ProxyBypassList
		{
			get
			{
				lock (_lock)
				{
					return _proxyBypassList;
				}
			}
			set
			{
				lock (_lock)
				{
					SetArrayValue(value, ref _proxyBypassList, "ProxyBypassList");
				}
			}
		}
		private string[] _proxyBypassList;
		#endregion

		#region Software update

		public bool WantCheckForSoftwareUpdate
		{
			get
			{
				lock (_lock)
				{
					return _wantCheckForSoftwareUpdate;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_wantCheckForSoftwareUpdate != value)
					{
						_wantCheckForSoftwareUpdate = value;
						SetDirty("WantCheckForSoftwareUpdate");
					}
				}
			}
		}
		private bool _wantCheckForSoftwareUpdate;


		public DateTime CheckForSoftwareUpdateTime
		{
			get
			{
				lock (_lock)
				{
					return _checkForSoftwareUpdateTime;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_checkForSoftwareUpdateTime != value)
					{
						_checkForSoftwareUpdateTime = value;
						SetDirty("CheckForSoftwareUpdateTime");
					}
				}
			}
		}
		/// <summary>
		/// The default is 30 minutes past the start of the day on which the instance is
		/// constructed.
		/// </summary>
		private DateTime _checkForSoftwareUpdateTime = DateTime.Today + TimeSpan.FromMinutes(30);


		public SftpConnectionProperties SoftwareUpdateConnectionProperties
		{
			get
			{
				lock (_lock)
				{
					return _softwareUpdateConnectionProperties;
				}
			}
			set
			{
				lock (_lock)
				{
					if (!SftpConnectionPropertiesComparer.Default.Equals(_softwareUpdateConnectionProperties, value))
					{
						_softwareUpdateConnectionProperties = value;
						SetDirty("SoftwareUpdateConnectionProperties");
					}
				}
			}
		}
		private SftpConnectionProperties _softwareUpdateConnectionProperties;
		#endregion

		#region Development

		public bool UseSeparateDesktop
		{
			get
			{
				lock (_lock)
				{
					return _useSeparateDesktop;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_useSeparateDesktop != value)
					{
						_useSeparateDesktop = value;
						SetDirty("UseSeparateDesktop");
					}
				}
			}
		}
		private bool _useSeparateDesktop;


		public bool UsePlayerMonitor
		{
			get
			{
				lock (_lock)
				{
					return _usePlayerMonitor;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_usePlayerMonitor != value)
					{
						_usePlayerMonitor = value;
						SetDirty("UsePlayerMonitor");
					}
				}
			}
		}
		private bool _usePlayerMonitor = true;

		public string SyncTypeExpr
		{
			get
			{
				lock (_lock)
				{
					return _syncTypeExpr;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_syncTypeExpr != value)
					{
						_syncTypeExpr = value;
						SetDirty("SyncTypeExpr");
					}
				}
			}
		}
		private string _syncTypeExpr;

		public string MulticastIPAddressExpr
		{
			get
			{
				lock (_lock)
				{
					return _multicastIPAddressExpr;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_multicastIPAddressExpr != value)
					{
						_multicastIPAddressExpr = value;
						SetDirty("MulticastIPAddressExpr");
					}
				}
			}
		}
		private string _multicastIPAddressExpr;

		public string MulticastPortExpr
		{
			get
			{
				lock (_lock)
				{
					return _multicastPortExpr;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_multicastPortExpr != value)
					{
						_multicastPortExpr = value;
						SetDirty("MulticastPortExpr");
					}
				}
			}
		}
		private string _multicastPortExpr;

		public int MulticastTtl
		{
			get
			{
				lock (_lock)
				{
					return _multicastTtl;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_multicastTtl != value)
					{
						_multicastTtl = value;
						SetDirty("MulticastTtl");
					}
				}
			}
		}
		private int _multicastTtl;

		#endregion

		#region Player monitor settings

		public const string NuaRestartService = "Restart Service";
		public const string NuaReboot = "Reboot";


		public bool WatchMemoryUsage
		{
			get
			{
				lock (_lock)
				{
					return _watchMemoryUsage;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_watchMemoryUsage != value)
					{
						_watchMemoryUsage = value;
						SetDirty("WatchMemoryUsage");
					}
				}
			}
		}
		private bool _watchMemoryUsage;


		public ulong MemoryUsageThresholdBytes
		{
			get
			{
				lock (_lock)
				{
					return _memoryUsageThresholdBytes;
				}
			}
			set
			{
				// Any value below 20971520 is raised to 20971520, so setting 1000 stores 20971520.
				// The check runs before the lock and before the comparison.
				value = Math.Max(value, 20971520);
				lock (_lock)
				{
					if (_memoryUsageThresholdBytes != value)
					{
						_memoryUsageThresholdBytes = value;
						SetDirty("MemoryUsageThresholdBytes");
					}
				}
			}
		}
		/// <summary>
		/// The default threshold. It is above the floor, so the setter leaves it unchanged when it
		/// is assigned again.
		/// </summary>
		private ulong _memoryUsageThresholdBytes = 734003200;


		public bool WatchNetworkAvailability
		{
			get
			{
				lock (_lock)
				{
					return _watchNetworkAvailability;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_watchNetworkAvailability != value)
					{
						_watchNetworkAvailability = value;
						SetDirty("WatchNetworkAvailability");
					}
				}
			}
		}
		private bool _watchNetworkAvailability;


		[XmlIgnore]
		public TimeSpan NetworkUnavailabilityThreshold
		{
			get
			{
				lock (_lock)
				{
					return _networkUnavailabilityThreshold;
				}
			}
			set
			{
				// The floor here is 1 minute, not the 1 second used by the reporting intervals,
				// and the default is 1 hour.
				TimeSpan MinInterval = TimeSpan.FromMinutes(1);
				if (value < MinInterval)
				{
					value = MinInterval;
				}

				lock (_lock)
				{
					if (_networkUnavailabilityThreshold != value)
					{
						_networkUnavailabilityThreshold = value;
						SetDirty("NetworkUnavailabilityThreshold");
					}
				}
			}
		}
		private TimeSpan _networkUnavailabilityThreshold = TimeSpan.FromHours(1);


		[PropertySetIgnore]
		public long NetworkUnavailabilityThresholdTicks
		{
			get
			{
				return NetworkUnavailabilityThreshold.Ticks;
			}
			set
			{
				// Any tick count is forwarded, but the threshold setter floors it, so 0 or a
				// negative count from XML becomes 1 minute rather than keeping the 1-hour default.
				NetworkUnavailabilityThreshold = TimeSpan.FromTicks(value);
			}
		}


		public string NetworkUnavailabilityAction
		{
			get
			{
				lock (_lock)
				{
					return _networkUnavailabilityAction;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_networkUnavailabilityAction != value)
					{
						_networkUnavailabilityAction = value;
						SetDirty("NetworkUnavailabilityAction");
					}
				}
			}
		}
		/// <summary>
		/// Defaults to NuaRestartService. The setter accepts any string, so the two constants are
		/// the known values, not an enforced set.
		/// </summary>
		private string _networkUnavailabilityAction = NuaRestartService;


		#endregion

		#region Workarounds

		public bool HasCheckedHardwareForWorkaround
		{
			get
			{
				lock (_lock)
				{
					return _hasCheckedHardwareForWorkaround;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_hasCheckedHardwareForWorkaround != value)
					{
						_hasCheckedHardwareForWorkaround = value;
						SetDirty("HasCheckedHardwareForWorkaround");
					}
				}
			}
		}
		private bool _hasCheckedHardwareForWorkaround;


		public bool IsResizeWorkaroundEnabled
		{
			get
			{
				lock (_lock)
				{
					return _isResizeWorkaroundEnabled;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_isResizeWorkaroundEnabled != value)
					{
						_isResizeWorkaroundEnabled = value;
						SetDirty("IsResizeWorkaroundEnabled");
					}
				}
			}
		}
		private bool _isResizeWorkaroundEnabled;


		public const string ResizeWorkaroundRuleStartup = "Startup";
		public const string ResizeWorkaroundRuleFirstVideo = "FirstVideo";
		public string ResizeWorkaroundRule
		{
			get
			{
				lock (_lock)
				{
					return _resizeWorkaroundRule;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_resizeWorkaroundRule != value)
					{
						_resizeWorkaroundRule = value;
						SetDirty("ResizeWorkaroundRule");
					}
				}
			}
		}
		/// <summary>
		/// Defaults to ResizeWorkaroundRuleFirstVideo. As with the network action, any string can
		/// be assigned.
		/// </summary>
		private string _resizeWorkaroundRule = ResizeWorkaroundRuleFirstVideo;


		public bool IsClippingWorkaroundEnabled
		{
			get
			{
				lock (_lock)
				{
					return _isClippingWorkaroundEnabled;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_isClippingWorkaroundEnabled != value)
					{
						_isClippingWorkaroundEnabled = value;
						SetDirty("IsClippingWorkaroundEnabled");
					}
				}
			}
		}
		private bool _isClippingWorkaroundEnabled;

		#endregion

		#region REST service

		public bool UseRestService
		{
			get
			{
				lock (_lock)
				{
					return _useRestService;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_useRestService != value)
					{
						_useRestService = value;
						SetDirty("UseRestService");
					}
				}
			}
		}
		private bool _useRestService;


		public string RestServiceUsername
		{
			get
			{
				lock (_lock)
				{
					return _restServiceUsername;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_restServiceUsername != value)
					{
						_restServiceUsername = value;
						SetDirty("RestServiceUsername");
					}
				}
			}
		}
		private string _restServiceUsername;


		public byte[] RestServiceHashedPassword
		{
			get
			{
				lock (_lock)
				{
					return _restServiceHashedPassword;
				}
			}
			set
			{
				lock (_lock)
				{
					// SetArrayValue stores the caller's array reference and turns an empty array
					// into null. Callers who need a stable copy use CopyRestServiceCredentials.
					SetArrayValue(value, ref _restServiceHashedPassword, "RestServiceHashedPassword");
				}
			}
		}
		private byte[] _restServiceHashedPassword;


		/// <summary>
		/// The username and the hash are set through two separate setters, each taking _lock on its
		/// own. A null or empty password clears the stored hash instead of hashing an empty string.
		/// </summary>
		public void SetRestServiceCredentials(string username, string password)
		{
			RestServiceUsername = username;
			if(string.IsNullOrEmpty(password))
			{
				RestServiceHashedPassword = null;
			}
			else
			{
				// Only the output of PasswordHasher.GenerateHashedPassword is kept; the plain
				// password is never stored in this object.
				RestServiceHashedPassword = PasswordHasher.GenerateHashedPassword(password);
			}
		}


		/// <summary>
		/// Reads both values under one lock acquisition, so the pair is consistent. The hash is
		/// copied into a new array, so changes the caller makes to it do not reach the stored
		/// value.
		/// </summary>
		public void CopyRestServiceCredentials(out string username, out byte[] hashedPassword)
		{
			lock (_lock)
			{
				username = _restServiceUsername;
				if (_restServiceHashedPassword == null)
				{
					hashedPassword = null;
				}
				else
				{
					hashedPassword = new byte[_restServiceHashedPassword.Length];
					_restServiceHashedPassword.CopyTo(hashedPassword, 0);
				}
			}
		}


		public bool IsSocketAuthenticationConfigured
		{
			get
			{
				lock (_lock)
				{
					return _restServiceHashedPassword != null && _restServiceHashedPassword != null;
				}
			}
		}


		/// <summary>
		/// Passes the current username and hash, read under _lock, to the static check, so a
		/// concurrent credential change cannot mix old and new values.
		/// </summary>
		public bool ValidateSocketCredentials(string testUsername, string testPassword)
		{
			lock (_lock)
			{
				return ValidateRestServiceCredentials(_restServiceUsername, _restServiceHashedPassword, testUsername, testPassword);
			}
		}


		/// <summary>
		/// Static so that credentials obtained elsewhere, for example from
		/// CopyRestServiceCredentials, can be checked without an instance.
		/// </summary>
		public static bool ValidateRestServiceCredentials(string currUsername, byte[] currHashedPassword, string testUsername, string testPassword)
		{
			// Returns false before hashing anything when no hash is stored or when a username or
			// the test password is null, empty or whitespace. A test password of "   " fails here.
			if (currHashedPassword == null
					|| String.IsNullOrWhiteSpace(currUsername) || String.IsNullOrWhiteSpace(testUsername)
					|| String.IsNullOrWhiteSpace(testPassword))
			{
				return false;
			}

			// Usernames match without regard to case ("Admin" matches "admin"); only the password
			// check goes through PasswordHasher.
			if(!String.Equals(currUsername, testUsername, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			return PasswordHasher.ValidatePassword(currHashedPassword, testPassword);
		}


		public string RestServiceCertificateSerialNumber
		{
			get
			{
				lock (_lock)
				{
					return _restServiceCertificateSerialNumber;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_restServiceCertificateSerialNumber != value)
					{
						_restServiceCertificateSerialNumber = value;
						SetDirty("RestServiceCertificateSerialNumber");
					}
				}
			}
		}
		private string _restServiceCertificateSerialNumber;


		public int RestServicePort
		{
			get
			{
				lock (_lock)
				{
					return _restServicePort;
				}
			}
			set
			{
				lock (_lock)
				{
					if (_restServicePort != value)
					{
						_restServicePort = value;
						SetDirty("RestServicePort");
					}
				}
			}
		}
		private int _restServicePort = DefaultPort;


		/// <summary>
		/// A private const can be declared after its use in the _restServicePort initializer; the
		/// value is fixed when compiled.
		/// </summary>
		private const int DefaultPort = 10561;
		#endregion

		#region Cloning and assignment

		/// <summary>
		/// Change the value of one of the array-valued properties. If the input is null or empty, the property value is
		/// set to null, otherwise it's set to the input array. This updates the property's dirty state.
		/// </summary>
		/// <typeparam name="T">The type of element in the array property.</typeparam>
		/// <param name="newValue">The new value of the property (null to clear it).</param>
		/// <param name="arrayValue">A reference to the internal value of the array property.</param>
		/// <param name="propertyName">The name of the property.</param>
		/// <returns>True if the property was modified (i.e. its value was changed).</returns>
		private bool SetArrayValue<T>(T[] newValue, ref T[] arrayValue, string propertyName)
		{
			// Worked cases: with null stored, an empty array changes nothing. With { "a" } stored,
			// a new { "a" } array is equal by SequenceEqual, so the old instance is kept and
			// nothing is marked. With { "a" } stored, null clears the field and marks the property
			// dirty.
			bool hasChanged = false;
			if(newValue != null && newValue.Any())
			{
				if(arrayValue == null || !arrayValue.SequenceEqual(newValue))
				{
					// The caller's array is kept by reference, not copied, and the getters return
					// it directly. Later in-place edits to it change the stored value without
					// marking anything dirty.
					arrayValue = newValue;
					hasChanged = true;
				}
			}
			else if (arrayValue != null)
			{
				arrayValue = null;
				hasChanged = true;
			}

			if(hasChanged)
			{
				SetDirty(propertyName);
			}
			return hasChanged;
		}

		/// <summary>
		/// Copy all of the properties from the source to this object, including dirty state.
		/// </summary>
		/// <param name="source">The object whose state is to be copied to this object.</param>
		public virtual void Assign(DeviceSettings source)
		{
			// Assigning an instance to itself returns at once, with no writes and no dirty marks.
			// A null source throws NullReferenceException at the first property read below.
			if(ReferenceEquals(this, source)) { return; }

			// Every copy goes through the public setter, so the target's clamps and normalization
			// apply, and only properties whose values actually differ become dirty on this
			// instance.
			CheckForSoftwareUpdateTime = source.CheckForSoftwareUpdateTime;
			// The DisplayIds setter stores the source's array reference and also sets
			// HasMigratedDisplayId to true on this instance.
			DisplayIds = source.DisplayIds;
			DisplayPort = source.DisplayPort;
			DisplayPowerOffTime = source.DisplayPowerOffTime;
			DisplayPowerOnTime = source.DisplayPowerOnTime;
			DisplayType = source.DisplayType;

			UseZalvatroServices = source.UseZalvatroServices;
			// The null-conditional call lets a null source value copy across as null, while a
			// non-null value is replaced by its Clone result before the comparer-based setter sees
			// it.
			ZalvatroServicesConnectionProperties = (SftpConnectionProperties) source.ZalvatroServicesConnectionProperties?.Clone();
			IotKeepAliveSeconds = source.IotKeepAliveSeconds;
			ZalvatroCloudApiBaseUrl = source.ZalvatroCloudApiBaseUrl;
			ZalvatroCloudSoftwareUpdateUrl = source.ZalvatroCloudSoftwareUpdateUrl;
			ZalvatroCloudHosts = CollectionsUtil.Clone(source.ZalvatroCloudHosts);
			// The ID is copied before the version and type. Its setter marks UseZalvatroCloud
			// dirty whenever copying it switches this instance between having a channel and having
			// none.
			ZalvatroCloudChannelId = source.ZalvatroCloudChannelId;
			ZalvatroCloudChannelName = source.ZalvatroCloudChannelName;
			ZalvatroCloudChannelVersion = source.ZalvatroCloudChannelVersion;
			ZalvatroCloudUseLatestChannel = source.ZalvatroCloudUseLatestChannel;
			IsZalvatroCloudPlaylogEnabled = source.IsZalvatroCloudPlaylogEnabled;
			// This runs after ZalvatroCloudChannelId has been copied. When the source has no
			// channel it clears the channel ID, version and type, and the two lines that follow
			// copy the type back from the source.
			UseZalvatroCloud = source.UseZalvatroCloud;
			ZalvatroCloudChannelType = source.ZalvatroCloudChannelType;
			CheckZalvatroCloudLabels = source.CheckZalvatroCloudLabels;

			HasMigrated53 = source.HasMigrated53;
			IsDisplayAdjustedOnPowerOn = source.IsDisplayAdjustedOnPowerOn;
			IsDisplayPowerManaged = source.IsDisplayPowerManaged;
			IsShareManaged = source.IsShareManaged;
			IsUnsupportedContentRefreshed = source.IsUnsupportedContentRefreshed;
			MonitorVideoInput = source.MonitorVideoInput;
			PlayerHeartbeatInterval = source.PlayerHeartbeatInterval;
			ProxyBypassList = CollectionsUtil.Clone(source.ProxyBypassList);
			UseProxy = source.UseProxy;
			ProxyConnectionProperties = (SftpConnectionProperties) source.ProxyConnectionProperties?.Clone();
			WantReboot = source.WantReboot;
			RebootTime = source.RebootTime;
			WantPlayerRestart = source.WantPlayerRestart;
			PlayerRestartRecurrenceType = source.PlayerRestartRecurrenceType;
			PlayerRestartTime = source.PlayerRestartTime;
			PlayerRestartInterval = source.PlayerRestartInterval;

			SendStatusInterval = source.SendStatusInterval;
			GestureHorizontalThreshold = source.GestureHorizontalThreshold;
			GestureVerticalThreshold = source.GestureVerticalThreshold;
			GestureSwipeSpeedThreshold = source.GestureSwipeSpeedThreshold;
			WindowsTouchSwipeSpeedThreshold = source.WindowsTouchSwipeSpeedThreshold;
			UseWindowsTouch = source.UseWindowsTouch;
			WindowsTouchDragThresholdX = source.WindowsTouchDragThresholdX;
			WindowsTouchDragThresholdY = source.WindowsTouchDragThresholdY;

			// Arrays from the source pass through CollectionsUtil helpers before their setters
			// run, as the hosts and bypass list do above. The setters still turn an empty result
			// into null.
			RestServiceHashedPassword = CollectionsUtil.Clone(source.RestServiceHashedPassword);
			RestServiceUsername = source.RestServiceUsername;
			RestServiceCertificateSerialNumber = source.RestServiceCertificateSerialNumber;
			RestServicePort = source.RestServicePort;

			SoftwareUpdateConnectionProperties = (SftpConnectionProperties) source.SoftwareUpdateConnectionProperties?.Clone();
			UseSeparateDesktop = source.UseSeparateDesktop;
			UsePlayerMonitor = source.UsePlayerMonitor;
			SyncTypeExpr = source.SyncTypeExpr;
			MulticastIPAddressExpr = source.MulticastIPAddressExpr;
			MulticastPortExpr = source.MulticastPortExpr;
			MulticastTtl = source.MulticastTtl;
			UseRestService = source.UseRestService;
			VolumeLevel = source.VolumeLevel;
			WantCheckForSoftwareUpdate = source.WantCheckForSoftwareUpdate;
			IsKeyboardWedgePresent = source.IsKeyboardWedgePresent;
			IsKeyboardWedgeLogged = source.IsKeyboardWedgeLogged;
			IsScreenshotConcealed = source.IsScreenshotConcealed;
			WantSendLogs = source.WantSendLogs;
			// SendLogsTimeWindows uses CollectionsUtil.DeepClone, while the other array properties
			// use CollectionsUtil.Clone.
			SendLogsTimeWindows = CollectionsUtil.DeepClone(source.SendLogsTimeWindows);

			IsScreenshotLogged = source.IsScreenshotLogged;
			ScreenshotHeight = source.ScreenshotHeight;
			ScreenshotInterval = source.ScreenshotInterval;
			ScreenshotWidth = source.ScreenshotWidth;
			WantSendScreenshot = source.WantSendScreenshot;
			WantSendStatus = source.WantSendStatus;

			WatchMemoryUsage = source.WatchMemoryUsage;
			MemoryUsageThresholdBytes = source.MemoryUsageThresholdBytes;
			WatchNetworkAvailability = source.WatchNetworkAvailability;
			NetworkUnavailabilityThreshold = source.NetworkUnavailabilityThreshold;
			NetworkUnavailabilityAction = source.NetworkUnavailabilityAction;

			HasCheckedHardwareForWorkaround = source.HasCheckedHardwareForWorkaround;
			IsResizeWorkaroundEnabled = source.IsResizeWorkaroundEnabled;
			ResizeWorkaroundRule = source.ResizeWorkaroundRule;
			IsClippingWorkaroundEnabled = source.IsClippingWorkaroundEnabled;

			LogLevel = source.LogLevel;
			PreferredMqttConnectionType = source.PreferredMqttConnectionType;
			WantSendLogsToZalvatroCloud = source.WantSendLogsToZalvatroCloud;
			SendLogsToZalvatroCloudInterval = source.SendLogsToZalvatroCloudInterval;
		}


		/// <summary>
		/// Copy all of the properties from the source to this object. Don't alter the dirty state of either the source
		/// or the target object except permit the transfer of the source's set of dirty properties to the target
		/// object, as if the values of all of those properties had been assigned by calls to their accessors.
		/// </summary>
		/// <param name="source">The object whose state is to be copied to this object.</param>
		public void AssignAndInheritDirty(DeviceSettings source)
		{
			// The source's dirty names are read before Assign runs, under the source's own lock.
			// Assign only reads from the source and never writes to it.
			IEnumerable<string> sourceDirtyProperties = source.DirtyPropertyNames();

			// Assign marks dirty on this instance whichever properties differed. Those marks are
			// then replaced by the source's set through AssignDirty.
			Assign(source);

			// Reset the dirty state of this object and then designate all of the source's dirty properties as dirty,
			// as if the values of those properties have been directly assigned to this object.
			lock (_lock)
			{
				// Taken under this instance's lock, so the replacement of the dirty set does not
				// overlap a setter on another thread.
				_properties.AssignDirty(sourceDirtyProperties);
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// The single monitor behind every getter, setter and dirty-set call. It is re-entrant,
		/// which lets setters call SetDirty and other setters, and lets the ticks proxies call
		/// their interval properties while already holding it.
		/// </summary>
		private readonly object _lock = new object();
		/// <summary>
		/// Created once in the constructor and never reassigned. It holds the dirty flags and the
		/// reflection-based access used by the IPropertySet members above.
		/// </summary>
		private readonly PropertySet _properties;
		#endregion
	}
}
