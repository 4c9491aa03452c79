using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace ContentManager.DataModel;

/// <summary>
/// Contains the settings for a deployment.  This data as a whole, can be
/// transferred to a client to enable the client to perform deployments when it
/// is not in a position to communicate back to the server (such as when it is
/// behind a firewall).
/// </summary>
[Serializable]
public class DeploymentSettings : IPropertySet
{
    /// <summary>
    /// Every getter and setter takes this lock, and it is re-entrant, so a setter can call SetDirty
    /// (which locks again) while already holding it.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Tracks which properties have changed since the last Clean. It is built from this instance,
    /// so property reflection goes through it.
    /// </summary>
    private readonly PropertySet _properties;

    /// <summary>
    /// A null schedule means "no schedule". The setter also stores null for an empty array, so an
    /// empty array is never kept.
    /// </summary>
    private Recurrence[] _pollingSchedule;
    private bool _isRemote;
    private TimeSpan _pollingInterval = TimeSpan.FromMinutes(60);
    /// <summary>
    /// A zero default means command polling has no interval until one is assigned.
    /// IsCommandPollingEnabled is a separate switch.
    /// </summary>
    private TimeSpan _commandPollingInterval = TimeSpan.FromMinutes(0);
    private bool _wantUsePollingScheduleForCommands;
    private bool _isCommandPollingEnabled;
    private TimeSpan _statusPollingInterval = TimeSpan.FromMinutes(15);
    private bool _isStatusUploadEnabled = true;
    private bool _isScreenshotUploadEnabled = true;
    private bool _isLogUploadEnabled = true;

    private string _idRaw;
    private SftpConnectionProperties _connectionProperties;
    private bool _isHighPriority;
    private bool _wantPurgeContent;
    private TimeSpan _contentAgeThreshold = TimeSpan.FromDays(60);
    private PurgeAction _purgeContentAction;
    private string _purgeContentFolder;
    private bool _wantCheckRetry;
    /// <summary>
    /// These defaults make CheckRetryConfigured depend only on WantCheckRetry: 3 retries, 15
    /// seconds apart.
    /// </summary>
    private int _checkRetryCount = 3;
    private TimeSpan _checkRetryInterval = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Constructs a new instance of the DeploymentSettings class.
    /// </summary>
    public DeploymentSettings()
    {
        // This must run before any property setter, because every setter calls SetDirty on this
        // field.
        _properties = new PropertySet(this);
    }

    /// <summary>
    /// Returns an indication if this instance has properties that have changed.
    /// </summary>
    /// <returns>
    /// True if at least one property has changed; otherwise, false.
    /// </returns>
    public bool IsDirty()
    {
        lock (_lock)
        {
            return _properties.IsDirty();
        }
    }

    /// <summary>
    /// Returns an indication if the specified property has been modified.  If the
    /// specified property does not exist in this instance, the invocation will not throw an
    /// exception and simply return false.
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    public bool IsDirty(string propertyName)
    {
        lock (_lock)
        {
            return _properties.IsDirty(propertyName);
        }
    }

    /// <summary>
    /// Sets the specified property as dirty.
    /// </summary>
    /// <param name="propertyName"></param>
    private void SetDirty(string propertyName)
    {
        lock (_lock)
        {
            _properties.SetDirty(propertyName);
        }
    }

    /// <summary>
    /// Clears the dirty flags on this instance and all child property sets.
    /// </summary>
    public void Clean()
    {
        lock (_lock)
        {
            _properties.Clean();
        }
    }

    /// <summary>
    /// Returns a sequence of names for properties that have changed.
    /// </summary>
    /// <returns></returns>
    private IEnumerable<string> DirtyPropertyNames()
    {
        lock (_lock)
        {
            // The sequence is returned inside the lock but may be enumerated after the lock is
            // released.
            return _properties.DirtyPropertyNames();
        }
    }

    /// <summary>
    /// Returns the state of the entire property set as a sequence of name/value pairs.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<KeyValuePair<string, object>> State()
    {
        lock (_lock)
        {
            return _properties.State();
        }
    }

    /// <summary>
    /// Returns the state of properties that have changed as a sequence of name/value pairs.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<KeyValuePair<string, object>> DirtyState()
    {
        lock (_lock)
        {
            return _properties.DirtyState();
        }
    }

    /// <summary>
    /// Returns an indication if a property with the specified name exists.
    /// </summary>
    /// <param name="propertyName">Property name</param>
    /// <param name="result"></param>
    /// <returns></returns>
    public bool TryGetPropertyByName(string propertyName, out PropertyInfo result)
    {
        // Unlike the dirty-state members, the reflection helpers take no lock.
        return _properties.TryGetPropertyByName(propertyName, out result);
    }

    /// <summary>
    /// Returns the property with the specified name.  If no property is found matching the name, an invalid operation exception will be thrown.
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    public PropertyInfo PropertyByName(string propertyName)
    {
        return _properties.PropertyByName(propertyName);
    }

    /// <summary>
    /// Returns the strongly typed value of a property.
    /// </summary>
    /// <param name="propertyInfo"></param>
    /// <returns></returns>
    public object Value(PropertyInfo propertyInfo)
    {
        return _properties.Value(propertyInfo);
    }

    /// <summary>
    /// Reflectively sets a property value.
    /// </summary>
    /// <param name="propertyInfo">Property metadata</param>
    /// <param name="value">Property value</param>
    public void SetValue(PropertyInfo propertyInfo, object value)
    {
        _properties.SetValue(propertyInfo, value);
    }

    /// <summary>
    /// Sets dirty values unrelated with real properties to force a refresh of all values.
    /// </summary>
    public void SetDirty()
    {
        lock (_lock)
        {
            // The name matches no real property. IsDirty() becomes true, but IsDirty(name) stays
            // false for every real property.
            _properties.SetDirty("DummyProperty");
        }
    }

    /// <summary>
    /// Gets or sets a schedule that specifies when a device will contact the
    /// server to check for updated content and settings.  The recurrence defines whe
    /// a device will contact the server for a new deployment.
    /// </summary>
    public Recurrence[] PollingSchedule
    {
        get
        {
            lock (_lock)
                return _pollingSchedule;
        }
        set
        {
            // Null and empty arrays are treated the same way, as a cleared schedule.
            if (value != null && value.Length > 0)
            {
                lock (_lock)
                {
                    // Schedules are compared element by element, so assigning an equal array
                    // leaves both the reference and the dirty flag unchanged.
                    if (_pollingSchedule == null || !_pollingSchedule.SequenceEqual(value))
                    {
                        // The caller's array is stored as is, not copied. Changing it later
                        // bypasses dirty tracking.
                        _pollingSchedule = value;
                        SetDirty("PollingSchedule");
                    }
                }
            }
            else
            {
                lock (_lock)
                {
                    if (_pollingSchedule != null)
                    {
                        // The property is marked dirty only when an existing schedule is actually
                        // cleared. Clearing an already-null schedule is a no-op.
                        _pollingSchedule = null;
                        SetDirty("PollingSchedule");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this device will access the server remotely
    /// via SFTP.
    /// </summary>
    /// <remarks>
    /// This property is needed for remote clients, which cannot process the
    /// SignageServerSettings, but still need to know if they should be deploying
    /// via SFTP.
    /// </remarks>
    public bool IsRemote
    {
        get
        {
            lock (_lock)
                return _isRemote;
        }
        set
        {
            lock (_lock)
            {
                if (_isRemote != value)
                {
                    _isRemote = value;
                    SetDirty("IsRemote");
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the interval between checks for new content via SFTP.
    /// </summary>
    [XmlIgnore]
    public TimeSpan PollingInterval
    {
        get
        {
            lock (_lock)
                return _pollingInterval;
        }
        set
        {
            lock (_lock)
            {
                if (_pollingInterval != value)
                {
                    _pollingInterval = value;
                    SetDirty("PollingInterval");
                }
            }
        }
    }


    /// <summary>
    /// Gets or sets the polling interval as ticks.
    /// </summary>
    public long PollingIntervalTicks
    {
        get => PollingInterval.Ticks;
        // This goes through the TimeSpan setter, so it gets the same change check and dirty flag.
        set => PollingInterval = TimeSpan.FromTicks(value);
    }

    /// <summary>
    /// Gets or sets the interval between checks via SFTP for remote commands. Used for stream control monitoring.
    /// </summary>
    [XmlIgnore]
    public TimeSpan CommandPollingInterval
    {
        get
        {
            lock (_lock)
                return _commandPollingInterval;
        }
        set
        {
            lock (_lock)
            {
                if (_commandPollingInterval != value)
                {
                    _commandPollingInterval = value;
                    SetDirty("CommandPollingInterval");
                }
            }
        }
    }


    /// <summary>
    /// Gets or sets the command polling interval as ticks.
    /// </summary>
    public long CommandPollingIntervalTicks
    {
        get => CommandPollingInterval.Ticks;
        set => CommandPollingInterval = TimeSpan.FromTicks(value);
    }

    /// <summary>
    /// Gets or sets the interval between status updates. Used for status monitoring.
    /// </summary>
    [XmlIgnore]
    public TimeSpan StatusPollingInterval
    {
        get
        {
            lock (_lock)
                return _statusPollingInterval;
        }
        set
        {
            lock (_lock)
            {
                if (_statusPollingInterval != value)
                {
                    _statusPollingInterval = value;
                    SetDirty("StatusPollingInterval");
                }
            }
        }
    }


    /// <summary>
    /// Gets or sets the status polling interval as ticks.
    /// </summary>
    public long StatusPollingIntervalTicks
    {
        get => StatusPollingInterval.Ticks;
        set => StatusPollingInterval = TimeSpan.FromTicks(value);
    }

    /// <summary>
    /// Gets or sets a flag that indicates if the polling schedule should be used for commands instead of polling interval.
    /// </summary>
    public bool WantUsePollingScheduleForCommands
    {
        get
        {
            lock (_lock)
                return _wantUsePollingScheduleForCommands;
        }
        set
        {
            lock (_lock)
            {
                if (_wantUsePollingScheduleForCommands != value)
                {
                    _wantUsePollingScheduleForCommands = value;
                    SetDirty("WantUsePollingScheduleForCommands");
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets a flag that indicates if polling for commands is enabled.
    /// </summary>
    public bool IsCommandPollingEnabled
    {
        get
        {
            lock (_lock)
                return _isCommandPollingEnabled;
        }
        set
        {
            lock (_lock)
            {
                if (_isCommandPollingEnabled != value)
                {
                    _isCommandPollingEnabled = value;
                    SetDirty("IsCommandPollingEnabled");
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets a flag that indicates if status monitoring is enabled.
    /// </summary>
    public bool IsStatusUploadEnabled
    {
        get
        {
            lock (_lock)
                return _isStatusUploadEnabled;
        }
        set
        {
            lock (_lock)
            {
                if (_isStatusUploadEnabled != value)
                {
                    _isStatusUploadEnabled = value;
                    SetDirty("IsStatusUploadEnabled");
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets a flag that indicates if screenshot monitoring is enabled.
    /// </summary>
    /// <seealso cref="SignageStatus.AreScreenshotsEnabled"/>
    public bool IsScreenshotUploadEnabled
    {
        get
        {
            lock (_lock)
                return _isScreenshotUploadEnabled;
        }
        set
        {
            lock (_lock)
            {
                if (_isScreenshotUploadEnabled != value)
                {
                    _isScreenshotUploadEnabled = value;
                    SetDirty("IsScreenshotUploadEnabled");
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets a flag that indicates if logs should be uploaded.
    /// </summary>
    public bool IsLogUploadEnabled
    {
        get
        {
            lock (_lock)
                return _isLogUploadEnabled;
        }
        set
        {
            lock (_lock)
            {
                if (_isLogUploadEnabled != value)
                {
                    _isLogUploadEnabled = value;
                    SetDirty("IsLogUploadEnabled");
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets a string containing characters that uniquely identify
    /// this signage server to the remote SFTP content distribution service,
    /// allowing each signage server to perform a remote deployment from a
    /// unique location.
    /// </summary>
    /// <remarks>
    /// Because this string is dependent on user input, it is not guaranteed to
    /// produce unique id's used by the SFTP content distribution service. IF COLLISIONS
    /// BETWEEN ID'S ARE POSSIBLE, THEY SHOULD BE AVOIDED BY APPROPRIATE PLACEMENT OF UNIQUE
    /// MACRO VALUES IN THIS STRING VALUE.
    /// </remarks>
    /// <seealso cref="IdExpanded"/>
    public string IdRaw
    {
        get
        {
            lock (_lock)
                return _idRaw;
        }
        set
        {
            lock (_lock)
            {
                if (_idRaw != value)
                {
                    _idRaw = value;
                    SetDirty("IdRaw");
                }
            }
        }
    }

    /// <summary>
    /// Gets a string containing characters that uniquely identify
    /// this signage server to the remote SFTP content distribution service,
    /// allowing each signage server to perform a remote deployment from a
    /// unique location.
    /// </summary>
    /// <remarks>
    /// This string value will identical to the <see cref="IdRaw"/>
    /// value, but will have environment variable macros expanded as applicable.  The usefulness of
    /// macros is twofold:
    /// 1. It allows unique substitutions to be made at runtime based upon
    /// information about the runtime environment.<br/>
    /// 2. It allows canonical deployment settings to be inserted into
    /// deployment data that can be associated with a wider variety of
    /// clients.
    /// </remarks>
    public string IdExpanded
    {
        get
        {
            var id = IdRaw;
            // Expansion happens only when a '%' is present. Each read re-expands against the
            // current process environment, and the result is never cached.
            return id != null && id.Contains("%")
                ? Environment.ExpandEnvironmentVariables(id)
                : id;
        }
        // The setter exists only so XmlSerializer will write the property. Values read back from
        // XML are discarded.
        set => _ = value; // Assignment not supported, readonly.
    }

    /// <summary>
    /// Gets or sets the Sftp service connection properties.
    /// </summary>
    public SftpConnectionProperties ConnectionProperties
    {
        get
        {
            lock (_lock)
                return _connectionProperties;
        }
        set
        {
            // Unlike the other setters, this one compares and assigns without taking the lock. The
            // comparison is by value, so an equal clone does not mark the property dirty.
            if (!SftpConnectionPropertiesComparer.Default.Equals(_connectionProperties, value))
            {
                _connectionProperties = value;
                SetDirty("ConnectionProperties");
            }
        }
    }

    /// <summary>
    /// Gets or sets whether this signage server should be shown in deployment lists as a high priority destination.
    /// </summary>
    public bool IsHighPriority
    {
        get
        {
            lock (_lock)
                return _isHighPriority;
        }
        set
        {
            lock (_lock)
            {
                if (_isHighPriority != value)
                {
                    _isHighPriority = value;
                    SetDirty("IsHighPriority");
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets a flag that indicates if content should be purged as needed.
    /// </summary>
    public bool WantPurgeContent
    {
        get
        {
            lock (_lock)
                return _wantPurgeContent;
        }
        set
        {
            lock (_lock)
            {
                if (_wantPurgeContent != value)
                {
                    _wantPurgeContent = value;
                    SetDirty("WantPurgeContent");
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets a timespan for how long of a grace period is permitted past expiration before content is actually
    /// scrubbed.
    /// </summary>
    [XmlIgnore]
    public TimeSpan ContentAgeThreshold
    {
        get
        {
            lock (_lock)
                return _contentAgeThreshold;
        }
        set
        {
            lock (_lock)
            {
                if (_contentAgeThreshold != value)
                {
                    _contentAgeThreshold = value;
                    SetDirty("ContentAgeThreshold");
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the content age threshold as ticks.
    /// </summary>
    public long ContentAgeThresholdTicks
    {
        get
        {
            lock (_lock)
            {
                // This getter and setter lock first and then call the TimeSpan accessors, which
                // lock again. That works only because Monitor is re-entrant.
                return ContentAgeThreshold.Ticks;
            }
        }
        set
        {
            lock (_lock)
            {
                ContentAgeThreshold = TimeSpan.FromTicks(value);
            }
        }
    }

    /// <summary>
    /// Gets or sets a PurgeAction indicating how to handle purged content.
    /// </summary>
    public PurgeAction PurgeContentAction
    {
        get
        {
            lock (_lock)
                return _purgeContentAction;
        }
        set
        {
            lock (_lock)
            {
                if (_purgeContentAction != value)
                {
                    _purgeContentAction = value;
                    SetDirty("PurgeContentAction");
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the folder where purged content will be moved.
    /// </summary>
    public string PurgeContentFolder
    {
        get
        {
            lock (_lock)
                return _purgeContentFolder;
        }
        set
        {
            lock (_lock)
            {
                if (_purgeContentFolder != value)
                {
                    _purgeContentFolder = value;
                    SetDirty("PurgeContentFolder");
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets a flag that indicates if a failed file check on the server should trigger a retry after a delay.
    /// </summary>
    public bool WantCheckRetry
    {
        get
        {
            lock (_lock)
                return _wantCheckRetry;
        }
        set
        {
            lock (_lock)
            {
                if (_wantCheckRetry != value)
                {
                    _wantCheckRetry = value;
                    SetDirty("WantCheckRetry");
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the number of retries to attempt in the event of a failure to update content on the server.
    /// </summary>
    public int CheckRetryCount
    {
        get
        {
            lock (_lock)
                return _checkRetryCount;
        }
        set
        {
            lock (_lock)
            {
                if (_checkRetryCount != value)
                {
                    _checkRetryCount = value;
                    SetDirty("CheckRetryCount");
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets a timespan for how long to wait between attempts to deploy content to the server after a failure.
    /// </summary>
    [XmlIgnore]
    public TimeSpan CheckRetryInterval
    {
        get
        {
            lock (_lock)
                return _checkRetryInterval;
        }
        set
        {
            lock (_lock)
            {
                if (_checkRetryInterval != value)
                {
                    _checkRetryInterval = value;
                    SetDirty("CheckRetryInterval");
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the retry interval as ticks.
    /// </summary>
    public long CheckRetryIntervalTicks
    {
        get
        {
            lock (_lock)
            {
                return CheckRetryInterval.Ticks;
            }
        }
        set
        {
            lock (_lock)
            {
                CheckRetryInterval = TimeSpan.FromTicks(value);
            }
        }
    }

    /// <summary>
    /// Gets if check/retry is enabled based on settings.
    /// </summary>
    public bool CheckRetryConfigured => WantCheckRetry && CheckRetryCount > 0 && CheckRetryInterval > TimeSpan.Zero;

    /// <summary>
    /// Assigns and copies properties from the specified deployment settings instance without
    /// changing the dirty state of any properties.
    /// </summary>
    /// <param name="source"></param>
    /// <seealso cref="AssignAndInheritDirty"/>
    public virtual void Assign(DeploymentSettings source)
    {
        // Self-assignment returns early. Otherwise the clone below would replace
        // ConnectionProperties with a copy of itself.
        if (ReferenceEquals(this, source))
            return;

        ContentAgeThreshold = source.ContentAgeThreshold;
        IsHighPriority = source.IsHighPriority;
        IsRemote = source.IsRemote;
        // The connection properties are cloned so the two instances do not share a mutable object.
        // The schedule array below is shared by reference.
        ConnectionProperties = (SftpConnectionProperties)source.ConnectionProperties?.Clone();
        IdRaw = source.IdRaw;
        PollingInterval = source.PollingInterval;
        PollingSchedule = source.PollingSchedule;
        PurgeContentAction = source.PurgeContentAction;
        PurgeContentFolder = source.PurgeContentFolder;
        WantPurgeContent = source.WantPurgeContent;
        CommandPollingInterval = source.CommandPollingInterval;
        WantUsePollingScheduleForCommands = source.WantUsePollingScheduleForCommands;
        IsCommandPollingEnabled = source.IsCommandPollingEnabled;
        StatusPollingInterval = source.StatusPollingInterval;
        IsScreenshotUploadEnabled = source.IsScreenshotUploadEnabled;
        IsLogUploadEnabled = source.IsLogUploadEnabled;
        IsStatusUploadEnabled = source.IsStatusUploadEnabled;
        WantCheckRetry = source.WantCheckRetry;
        CheckRetryCount = source.CheckRetryCount;
        CheckRetryInterval = source.CheckRetryInterval;
    }

    /// <summary>
    /// Copies embedded deployment-related properties from the specified SignageServerSettings instance without
    /// changing the dirty state of any properties.
    /// </summary>
    /// <param name="source"></param>
    public virtual void Assign(SignageServerSettings source)
    {
        IsRemote = source.UseSftpDeploy;
        ConnectionProperties = (SftpConnectionProperties)source.SftpConnectionProperties?.Clone();
        IdRaw = source.SftpDeploymentId;
        PollingInterval = source.RemoteDeployPollingInterval;
        // A null or empty recurrence list clears the schedule, as the PollingSchedule setter
        // treats both as null.
        PollingSchedule = source.DeploymentRecurrences?.ToArray();
    }

    /// <summary>
    /// Copies embedded deployment-related properties from the specified SignageStatus instance without
    /// changing the dirty state of any properties.
    /// </summary>
    /// <param name="source"></param>
    public virtual void Assign(SignageStatus source)
    {
        ContentAgeThreshold = source.ContentAgeThreshold;
        PurgeContentAction = source.PurgeContentAction;
        PurgeContentFolder = source.PurgeContentFolder;
        WantPurgeContent = source.PurgeContent;
    }

    /// <summary>
    /// Assigns property values from another DeploymentSettings instance to this instance without changing the dirty
    /// flags on this instance, then it sets the same dirty flags on this instance as the source.
    /// </summary>
    /// <param name="source"></param>
    public void AssignAndInheritDirty(DeploymentSettings source)
    {
        // Assign may already have set dirty flags for changed values. The flags are copied from
        // the source afterwards.
        Assign(source);

        // Flags Assign set are cleared first, so only the source's dirty names remain set (none
        // when the source is clean).
        Clean();
        foreach (var name in source.DirtyPropertyNames())
        {
            SetDirty(name);
        }
    }
}
