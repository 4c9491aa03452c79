using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel;

/// <summary>
/// Contains information about the status of the host's environment as it pertains to deployment.  This includes the
/// timestamps of the last attempts to download new attributes and content.
/// </summary>
[Serializable]
public class DeploymentStatus
{
    private readonly object _lock = new();

    /// <summary>
    /// DateTime.MinValue means "never happened". ClearTimestamps resets to this value to force a
    /// new deployment.
    /// </summary>
    private DateTime _deploymentTime = DateTime.MinValue;
    private DateTime _attributesTime = DateTime.MinValue;
    private DateTime _commandsTime = DateTime.MinValue;

    private DateTime _remoteCommandsLastCheckTime = DateTime.MinValue;
    private DateTime _remoteCommandsLastDeploymentTime = DateTime.MinValue;
    private DateTime _remoteCommandsLastErrorTime = DateTime.MinValue;

    private DateTime _remoteDeploymentLastCheckTime = DateTime.MinValue;
    private DateTime _remoteDeploymentLastDeploymentTime = DateTime.MinValue;
    private DateTime _remoteDeploymentLastErrorTime = DateTime.MinValue;

    private string _remoteCommandsLastErrorMessage;
    private DeploymentCheckResult _remoteCommandsCheckResult;

    /// <summary>
    /// The list object is never replaced, only refilled. Readers holding a reference see later
    /// updates, but reading it takes no lock.
    /// </summary>
    private readonly List<string> _remoteDownloadedContentFiles = [];
    private string _remoteDeploymentLastErrorMessage;
    private DeploymentCheckResult _remoteDeploymentCheckResult;

    private List<string> _badHashes = [];
    private int _deploymentRetryCount;
    /// <summary>
    /// There is a single flag for the whole status, unlike DeploymentSettings, which tracks each
    /// property by name.
    /// </summary>
    private bool _isDirty;

    /// <summary>
    /// Gets whether any properties have been modified since the last call to MarkClean.
    /// </summary>
    [XmlIgnore]
    public bool IsDirty
    {
        get
        {
            lock (_lock)
            {
                return _isDirty;
            }
        }
    }

    /// <summary>
    /// Marks this instance as dirty.
    /// </summary>
    public void MarkDirty()
    {
        lock (_lock)
        {
            _isDirty = true;
        }
    }

    /// <summary>
    /// Resets the dirty state of this instance to false.
    /// </summary>
    public void MarkClean()
    {
        lock (_lock)
        {
            _isDirty = false;
        }
    }

    /// <summary>
    /// Gets or sets the timestamp of the last content deployment.
    /// </summary>
    /// <remarks>
    /// This datetime represents the last time a deployment was
    /// completed.
    /// </remarks>
    public DateTime DeploymentTime
    {
        get
        {
            lock (_lock)
                return _deploymentTime;
        }
        set
        {
            lock (_lock)
            {
                if (_deploymentTime != value)
                {
                    _deploymentTime = value;
                    MarkDirty();
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the timestamp of the last local custom attributes update.
    /// </summary>
    /// <remarks>
    /// This datetime represents the last time a deployment was
    /// attempted on the current thread.
    /// </remarks>
    public DateTime AttributesTime
    {
        get
        {
            lock (_lock)
                return _attributesTime;
        }
        set
        {
            lock (_lock)
            {
                if (_attributesTime != value)
                {
                    _attributesTime = value;
                    MarkDirty();
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the timestamp of the last successful command monitor check.
    /// </summary>
    /// <remarks>
    /// This datetime represents the last time a check for remote signage control commands was completed.
    /// </remarks>
    public DateTime CommandsTime
    {
        get
        {
            lock (_lock)
                return _commandsTime;
        }
        set
        {
            lock (_lock)
            {
                if (_commandsTime != value)
                {
                    _commandsTime = value;
                    MarkDirty();
                }
            }
        }
    }

    /// <summary>
    /// Clears the deployment timestamps in this instance.  This is typically done in response
    /// to a user request to force a new deployment.
    /// </summary>
    public void ClearTimestamps()
    {
        // Each assignment goes through its setter, so the instance becomes dirty only if at least
        // one timestamp was not already MinValue.
        DeploymentTime
            = CommandsTime
            = AttributesTime
            = DateTime.MinValue;
    }

    /// <summary>
    /// Gets or sets the last check time for remote commands.
    /// </summary>
    /// <remarks>
    /// The value is assimilated to UTC time in this setter.
    /// </remarks>
    public DateTime RemoteCommandsLastCheckTime
    {
        get
        {
            lock (_lock)
                return _remoteCommandsLastCheckTime;
        }
        set
        {
            // Conversion happens before comparing, so a local time and its UTC equivalent count as
            // the same value. A value with Kind Unspecified is treated as local.
            value = value.ToUniversalTime();
            lock (_lock)
            {
                if (_remoteCommandsLastCheckTime != value)
                {
                    _remoteCommandsLastCheckTime = value;
                    MarkDirty();
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the last deployment time for remote commands.
    /// </summary>
    /// <remarks>
    /// The value is assimilated to UTC time in this setter.
    /// </remarks>
    public DateTime RemoteCommandsLastDeploymentTime
    {
        get
        {
            lock (_lock)
                return _remoteCommandsLastDeploymentTime;
        }
        set
        {
            value = value.ToUniversalTime();
            lock (_lock)
            {
                if (_remoteCommandsLastDeploymentTime != value)
                {
                    _remoteCommandsLastDeploymentTime = value;
                    MarkDirty();
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the last deployment error message for remote commands.
    /// </summary>
    public string RemoteCommandsLastErrorMessage
    {
        get
        {
            lock (_lock)
                return _remoteCommandsLastErrorMessage;
        }
        set
        {
            lock (_lock)
            {
                if (_remoteCommandsLastErrorMessage != value)
                {
                    _remoteCommandsLastErrorMessage = value;
                    MarkDirty();
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the last deployment error time for remote commands.
    /// </summary>
    /// <remarks>
    /// The value is assimilated to UTC time in this setter.
    /// </remarks>
    public DateTime RemoteCommandsLastErrorTime
    {
        get
        {
            lock (_lock)
                return _remoteCommandsLastErrorTime;
        }
        set
        {
            value = value.ToUniversalTime();
            lock (_lock)
            {
                if (_remoteCommandsLastErrorTime != value)
                {
                    _remoteCommandsLastErrorTime = value;
                    MarkDirty();
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the last deployment check result for remote commands.
    /// </summary>
    public DeploymentCheckResult RemoteCommandsCheckResult
    {
        get
        {
            lock (_lock)
                return _remoteCommandsCheckResult;
        }
        set
        {
            lock (_lock)
            {
                if (_remoteCommandsCheckResult != value)
                {
                    _remoteCommandsCheckResult = value;
                    MarkDirty();
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the last check time for remote deployment.
    /// </summary>
    /// <remarks>
    /// The value is assimilated to UTC time in this setter.
    /// </remarks>
    public DateTime RemoteDeploymentLastCheckTime
    {
        get
        {
            lock (_lock)
                return _remoteDeploymentLastCheckTime;
        }
        set
        {
            value = value.ToUniversalTime();
            lock (_lock)
            {
                if (_remoteDeploymentLastCheckTime != value)
                {
                    _remoteDeploymentLastCheckTime = value;
                    MarkDirty();
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the last deployment time for remote deployment.
    /// </summary>
    /// <remarks>
    /// The value is assimilated to UTC time in this setter.
    /// </remarks>
    public DateTime RemoteDeploymentLastDeploymentTime
    {
        get
        {
            lock (_lock)
                return _remoteDeploymentLastDeploymentTime;
        }
        set
        {
            value = value.ToUniversalTime();
            lock (_lock)
            {
                if (_remoteDeploymentLastDeploymentTime != value)
                {
                    _remoteDeploymentLastDeploymentTime = value;
                    MarkDirty();
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the last deployment error message for remote deployment.
    /// </summary>
    public string RemoteDeploymentLastErrorMessage
    {
        get
        {
            lock (_lock)
                return _remoteDeploymentLastErrorMessage;
        }
        set
        {
            lock (_lock)
            {
                if (_remoteDeploymentLastErrorMessage != value)
                {
                    _remoteDeploymentLastErrorMessage = value;
                    MarkDirty();
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the last deployment error time for remote deployment.
    /// </summary>
    /// <remarks>
    /// The value is assimilated to UTC time in this setter.
    /// </remarks>
        public DateTime RemoteDeploymentLastErrorTime
        {
            get
            {
                lock (_lock)
                    return _remoteDeploymentLastErrorTime;
            }
            set
            {
                value = value.ToUniversalTime();
                lock (_lock)
                {
                    if (_remoteDeploymentLastErrorTime != value)
                    {
                        _remoteDeploymentLastErrorTime = value;
                        MarkDirty();
                    }
                }
            }
        }


        /// <summary>
        /// Gets or sets the list of content hashes flagged as bad during deployment checks.
        /// </summary>
        [XmlIgnore]
        public List<string> BadHashes
        {
            get
            {
                lock (_lock)
                    return _badHashes;
            }
            set
            {
                lock (_lock)
                    _badHashes = value;
            }
        }

        /// <summary>
        /// Gets or sets the list of content entries downloaded during the last remote deployment.
        /// </summary>
        public List<string> RemoteDeploymentDownloadedContentFiles
        {
            // The getter returns the live internal list without locking.
            get => _remoteDownloadedContentFiles;
            set
            {
                lock (_lock)
                {
                    // The contents are copied rather than the reference stored. This setter always
                    // marks dirty, even when the new contents are equal.
                    _remoteDownloadedContentFiles.Clear();
                    // Null clears the list instead of throwing.
                    if (value != null)
                    {
                        _remoteDownloadedContentFiles.AddRange(value);
                    }

                    MarkDirty();
                }
            }
        }

    /// <summary>
    /// Replaces the downloaded content file manifest based on manifest entries.
    /// </summary>
    /// <param name="entries">Files included in deployment</param>
    public void SetDownloadedFiles(IEnumerable<ContentManifestEntry> entries)
    {
        lock (_lock)
        {
            _remoteDownloadedContentFiles.Clear();
            // Entries with no Path are skipped. For the rest, the FileName, not the Path, is
            // recorded. Null entries throws.
            _remoteDownloadedContentFiles.AddRange(
                from entry in entries
                where !string.IsNullOrEmpty(entry.Path)
                select entry.FileName);
            MarkDirty();
        }
    }

    /// <summary>
    /// Gets or sets the last deployment check result for remote deployment.
    /// </summary>
    public DeploymentCheckResult RemoteDeploymentCheckResult
    {
        get
        {
            lock (_lock)
                return _remoteDeploymentCheckResult;
        }
        set
        {
            lock (_lock)
            {
                if (_remoteDeploymentCheckResult != value)
                {
                    _remoteDeploymentCheckResult = value;
                    MarkDirty();
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the retry attempt counter for failed deployment checks.
    /// </summary>
    public int DeploymentCheckRetryCount
    {
        get
        {
            lock (_lock)
                return _deploymentRetryCount;
        }
        set
        {
            lock (_lock)
            {
                if (_deploymentRetryCount != value)
                {
                    _deploymentRetryCount = value;
                    MarkDirty();
                }
            }
        }
    }

    /// <summary>
    /// Assigns and copies properties from the specified deployment status instance without
    /// changing the dirty state of any properties.
    /// </summary>
    /// <param name="source"></param>
    /// <seealso cref="AssignAndInheritDirty"/>
    public virtual void Assign(DeploymentStatus source)
    {
        if (ReferenceEquals(this, source))
            return;

        AttributesTime = source.AttributesTime;
        DeploymentTime = source.DeploymentTime;
        CommandsTime = source.CommandsTime;
        RemoteCommandsCheckResult = source.RemoteCommandsCheckResult;
        RemoteCommandsLastCheckTime = source.RemoteCommandsLastCheckTime;
        RemoteCommandsLastDeploymentTime = source.RemoteCommandsLastDeploymentTime;
        RemoteCommandsLastErrorMessage = source.RemoteCommandsLastErrorMessage;
        RemoteCommandsLastErrorTime = source.RemoteCommandsLastErrorTime;
        RemoteDeploymentLastCheckTime = source.RemoteDeploymentLastCheckTime;
        RemoteDeploymentLastDeploymentTime = source.RemoteDeploymentLastDeploymentTime;
        // This reads the source's field directly. It holds the same value as the property, but
        // without taking the source's lock.
        RemoteDeploymentLastErrorMessage = source._remoteDeploymentLastErrorMessage;
        RemoteDeploymentLastErrorTime = source.RemoteDeploymentLastErrorTime;
        // The setter copies the source list, so the two instances do not share a list.
        RemoteDeploymentDownloadedContentFiles = source.RemoteDeploymentDownloadedContentFiles;
        RemoteDeploymentCheckResult = source.RemoteDeploymentCheckResult;
        BadHashes = source.BadHashes?.ToList();
        DeploymentCheckRetryCount = source.DeploymentCheckRetryCount;
    }

    /// <summary>
    /// Applies properties from the embedded deployment status from the specified SignageServerSettings instance
    /// without changing the dirty state of any properties.
    /// </summary>
    /// <remarks>
    /// This method only copies deployment status.  It will not update any other properties on this instance.
    /// </remarks>
    /// <param name="source"></param>
    public virtual void Assign(SignageServerSettings source)
    {
        AttributesTime = source.AttributesTime;
        DeploymentTime = source.DeploymentTime;
    }

    /// <summary>
    /// Assigns property values from another DeploymentStatus instance to this instance without changing the dirty
    /// flag on this instance, then it sets the same dirty flag on this instance as the source.
    /// </summary>
    /// <param name="source"></param>
    public void AssignAndInheritDirty(DeploymentStatus source)
    {
        Assign(source);

        // Assign may have marked this instance dirty. The source's single flag then decides the
        // final state.
        if (source.IsDirty)
        {
            MarkDirty();
        }
        else
        {
            MarkClean();
        }
    }
}
