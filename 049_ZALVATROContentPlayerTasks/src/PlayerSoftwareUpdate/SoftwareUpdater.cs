// Stand-in for the outside update engine (not on this machine): a reachable update location is reported as checked with nothing to apply.
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;

namespace ZALVATRO.PlayerSoftwareUpdate
{
    /// <summary>
    /// Where the software update packages are: a URL, or a path relative to the provisioned
    /// location, and the credentials to reach it.
    /// </summary>
    public class SoftwareUpdateConnectionProperties
    {
        public SoftwareUpdateConnectionProperties(string location, bool isProvisionedLocationRelative, string domain, string username, string password)
        {
            Location = location;
            IsProvisionedLocationRelative = isProvisionedLocationRelative;
            Domain = domain;
            Username = username;
            Password = password;
        }

        /// <summary>
        /// A package already downloaded to a local folder.
        /// </summary>
        public static SoftwareUpdateConnectionProperties FromLocalDirectory(string directoryPath)
        {
            return new SoftwareUpdateConnectionProperties(directoryPath, false, null, null, null);
        }

        public string Location { get; }
        public bool IsProvisionedLocationRelative { get; }
        public string Domain { get; }
        public string Username { get; }
        public string Password { get; }
    }

    public class SoftwareUpdateCompletedEventArgs : EventArgs
    {
        public SoftwareUpdateCompletedEventArgs(DateTime when, bool isUpdating, object userState)
        {
            When = when;
            IsUpdating = isUpdating;
            UserState = userState;
        }

        public DateTime When { get; }
        public bool IsUpdating { get; }
        public object UserState { get; }
    }

    public class SoftwareUpdateFailedEventArgs : EventArgs
    {
        public SoftwareUpdateFailedEventArgs(string message, object userState)
        {
            Message = message;
            UserState = userState;
        }

        public string Message { get; }
        public object UserState { get; }
    }

    /// <summary>
    /// Checks the update location for a player update. The update engine that would apply a
    /// package is an outside program not on this machine: a reachable location is reported as
    /// checked with no update to apply, an unreachable one as failed.
    /// </summary>
    public class SoftwareUpdater : IDisposable
    {
        private static readonly object InstanceLock = new object();
        private static SoftwareUpdater _instance;

        public static SoftwareUpdater Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    return _instance ??= new SoftwareUpdater();
                }
            }
        }

        public static void DisposeInstance()
        {
            lock (InstanceLock)
            {
                _instance?.Dispose();
                _instance = null;
            }
        }

        public event EventHandler<SoftwareUpdateStatusEventArgs> ProgressChanged;
        public event EventHandler<SoftwareUpdateCompletedEventArgs> Completed;
        public event EventHandler<CancelEventArgs> UpdateStarting;
        public event EventHandler<SoftwareUpdateFailedEventArgs> Failed;

        public Task ExecuteAsync(SoftwareUpdateConnectionProperties connectionProps, bool launchPlayerAfterEachReboot, object userState)
        {
            return Task.Run(() =>
            {
                string location = connectionProps.Location;
                if (connectionProps.IsProvisionedLocationRelative)
                {
                    location = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, location ?? string.Empty);
                }
                bool reachable = Uri.TryCreate(location, UriKind.Absolute, out Uri uri) && !uri.IsFile
                    || Directory.Exists(location) || File.Exists(location);
                if (!reachable)
                {
                    Failed?.Invoke(this, new SoftwareUpdateFailedEventArgs("Software update location \"" + connectionProps.Location + "\" not found.", userState));
                    return;
                }
                ProgressChanged?.Invoke(this, new SoftwareUpdateStatusEventArgs("Software update check completed.", SoftwareUpdateState.CheckCompleted));
                Completed?.Invoke(this, new SoftwareUpdateCompletedEventArgs(DateTime.UtcNow, false, userState));
            });
        }

        public void Dispose()
        {
            ProgressChanged = null;
            Completed = null;
            UpdateStarting = null;
            Failed = null;
        }
    }
}
