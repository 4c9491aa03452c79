/*
 * Shared core of a content player. It keeps device settings and status, and it talks to a
 * background service over IPC through a message sender guarded by a lock. It also opens its own
 * named-pipe receiver for requests coming back from that service. The expected order is to create
 * the sender, open the receiver with a pipe name, then register with the service; teardown sends
 * an unregister request before disposing the receiver. Settings retrieval falls back to reading
 * from disk when the service request fails. A mutex-based synchronizer lets a process learn
 * whether it owns a named session-local instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Util;
using static ContentManager.Util.Windows;

using ZALVATRO.DeviceManagement;

using ZalvaTro.Base;
using ZALVATRO.CloudClient;
using ZalvaTro.Download;
using ZalvaTro.PlayerViewWpf;
using ZalvaTro.ContentPlayerShared.IPC;
using ZalvaTro.PlayerManagerLink;

using User32 = ContentManager.Util.PInvoke;

using Signage;

namespace ZalvaTro.ContentPlayerShared
{
    public abstract partial class AppCore
    {
        /// <summary>
        /// Guards the sender field, the shutdown flag and the receiver swaps done in
        /// RegisterWithService and DisposeIpcMessageReceiver.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// These instances are never replaced; the Assign methods copy into them, so references
        /// held elsewhere see each update.
        /// </summary>
        public DeviceSettings DeviceSettings { get; } = new DeviceSettings();
        public DeviceStatus DeviceStatus { get; } = new DeviceStatus();



        /// <summary>
        /// Null until InitializeServiceMessageSender runs and again after
        /// DisposeServiceMessageSender; read it through ServiceLayer.
        /// </summary>
        ContentPlayerServiceMessageSender _serviceMessageSender;
        /// <summary>
        /// Created at most once by InitializeIpcMessageReceiver; its pipe name is what gets
        /// registered with the service.
        /// </summary>
        MessageReceiver<PlayerRequest, PlayerResponse, PlayerResponseFailure> _ipcMessageReceiver;

        bool _isShuttingDown;


        /// <summary>
        /// Concrete players supply these names; the base class only forwards the monitor window
        /// prefix and uses the product name in the start message.
        /// </summary>
        protected abstract string ApplicationExecutablePath { get; }
        protected abstract string ApplicationStartupPath { get; }
        protected abstract string ApplicationProductName { get; }
        public abstract string ContentPlayerProcessName { get; }
        public abstract string ContentPlayerExeFileName { get; }
        public abstract string ContentPlayerWindowClassPrefix { get; }
        public abstract string ContentPlayerMonitorWindowClassPrefix { get; }


        // WinAPI.
        [DllImport("user32.dll")] private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);



        /// <summary>
        /// Returns null before initialization or after disposal; the request wrappers below then
        /// hit a NullReferenceException, which their catch blocks turn into a default result.
        /// </summary>
        protected ContentPlayerServiceMessageSender ServiceLayer {
            get {
                lock (_lock) {
                    return _serviceMessageSender;
                }
            }
        }

        protected void InitializeServiceMessageSender()
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Initializing service IPC message sender.");
            }

            lock (_lock)
            {
                // Repeated calls keep the existing sender, so initialization is idempotent.
                if (_serviceMessageSender == null)
                {
                    _serviceMessageSender = new ContentPlayerServiceMessageSender();
                }
            }
        }

        protected void DisposeServiceMessageSender() {
            if (Logging.IsDebugEnabled) {
                Logging.Logger.Debug("Disposing of service IPC message sender.");
            }

            ContentPlayerServiceMessageSender serviceMessageSender;

            // The field is swapped to null under the lock and disposed outside it, so readers of
            // ServiceLayer stop seeing the sender and a second call disposes nothing.
            lock (_lock) {
                serviceMessageSender = _serviceMessageSender;
                _serviceMessageSender = null;
            }

            serviceMessageSender?.Dispose();
        }

        public event EventHandler DeviceSettingsChanged;

        protected virtual void OnDeviceSettingsChanged(EventArgs e)
        {
            DeviceSettingsChanged?.Invoke(this, e);
        }

        /// <summary>
        /// A null argument is ignored and the current settings stay as they were. The handlers of
        /// DeviceSettingsChanged run before ControlMetrics is updated, so they still see the old
        /// gesture thresholds.
        /// </summary>
        protected void AssignDeviceSettings(DeviceSettings deviceSettings)
        {
            if (deviceSettings == null) return;

            DeviceSettings.Assign(deviceSettings);
            DeviceSettings.Clean();

            ConfigureLogLevel();
            ProxySettings.Configure(DeviceSettings);
            OnDeviceSettingsChanged(EventArgs.Empty);

            var controlMetrics = ControlMetrics.Instance;
            controlMetrics.DragThresholdX = DeviceSettings.GestureHorizontalThreshold;
            controlMetrics.DragThresholdY = DeviceSettings.GestureVerticalThreshold;
            controlMetrics.WindowsTouchDragThresholdX = DeviceSettings.WindowsTouchDragThresholdX;
            controlMetrics.WindowsTouchDragThresholdY = DeviceSettings.WindowsTouchDragThresholdY;
            controlMetrics.WindowsTouchSwipeSpeedThreshold = DeviceSettings.WindowsTouchSwipeSpeedThreshold;
            controlMetrics.GestureSwipeSpeedThreshold = DeviceSettings.GestureSwipeSpeedThreshold;
            controlMetrics.UseWindowsTouch = DeviceSettings.UseWindowsTouch;
        }

        void ConfigureLogLevel()
        {
            try
            {
                // Parsing ignores case; a null or unknown name throws, is logged, and leaves the
                // previous root level in place.
                Logging.RootLevel = (LogLevel)Enum.Parse(typeof(LogLevel), DeviceSettings.LogLevel, true);
            }
            catch (Exception e2)
            {
                Logging.Logger.Error("Error setting log level from device settings.", e2);
            }
        }

        protected void AssignDeviceStatus(DeviceStatus deviceStatus)
        {
            if (deviceStatus == null) return;

            DeviceStatus.Assign(deviceStatus);
            DeviceStatus.MarkClean();
        }



        /// <summary>
        /// The returned object is never null. If the service request returns false or throws, each
        /// of the three disk loads runs independently, and each one that fails leaves only its own
        /// field null.
        /// </summary>
        public ServiceResponseSettings RetrieveAllSettingsAndStatuses()
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Retrieving player settings.");
            }

            ServiceResponseSettings result = null;

            // First try to get the settings from the service.
            try
            {
                var request = new ServiceRequestSendSettings()
                {
                    WantDeploymentConfigurations = true,
                    WantDeviceSettings = true,
                    WantDeviceStatus = true,
                    WantPlayerProfiles = true
                };

                ServiceResponseSettings r2;
                // A false return leaves result null, which triggers the file fallback below just
                // as an exception does.
                if (ServiceLayer.Request(request, out r2))
                {
                    result = r2;
                }
            }
            catch (Exception e2)
            {
                Logging.Logger.Error("Error retrieving settings.", e2);
            }

            // If that failed, attempt to load them directly from disk.
            if (result == null)
            {
                // Logged at error level even though a recovery attempt follows.
                Logging.Logger.Error("Attempting to load settings directly from file.");

                var settingsLoader = new SettingsLoader();

                DeviceSettings deviceSettings;
                DeviceStatus deviceStatus;

                try
                {
                    settingsLoader.LoadDeviceSettings(out deviceSettings, out deviceStatus);
                }
                catch (Exception e)
                {
                    Logging.Logger.Error("Error loading device settings.", e);

                    deviceSettings = null;
                    deviceStatus = null;
                }

                DeploymentManagement.DeploymentConfiguration[] deploymentConfigurations;

                try
                {
                    deploymentConfigurations = DeploymentManagement.DeploymentUtil.LoadAllConfigurationsFromFile().ToArray();
                }
                catch (Exception e)
                {
                    Logging.Logger.Error("Error loading deployment configurations.", e);

                    deploymentConfigurations = null;
                }

                SerializableKeyValuePair<string, PlayerProfile>[] playerProfiles;

                try
                {
                    playerProfiles = SerializableKeyValuePair.FromDict(settingsLoader.LoadProfiles()).ToArray();
                }
                catch (Exception e)
                {
                    Logging.Logger.Error("Error loading profiles.", e);

                    playerProfiles = null;
                }

                result = new ServiceResponseSettings()
                {
                    DeploymentConfigurations = deploymentConfigurations,
                    DeviceSettings = deviceSettings,
                    DeviceStatus = deviceStatus,
                    PlayerProfiles = playerProfiles
                };
            }

            return result;
        }

        /// <summary>
        /// When the request fails or throws, the caller gets a freshly constructed
        /// ServiceResponseResult instead of null, so failure has to be read from its contents.
        /// </summary>
        public ServiceResponseResult WritePersistentVariable(string profileName, string deploymentId, Guid domain, string key, string value)
        {
            var result = new ServiceResponseResult();

            try
            {
                var request = new ServiceRequestWritePersistentVariable()
                {
                    ProfileName = profileName,
                    DeploymentId = deploymentId,
                    Domain = domain,
                    Key = key,
                    Value = value
                };

                ServiceResponseResult r2;
                if (ServiceLayer.Request(request, out r2))
                {
                    result = r2;
                }
            }
            catch (Exception e2)
            {
                Logging.Logger.Error(
                    "Error sending message to persist variable " + key + " for deployment " + deploymentId, e2);
            }

            return result;
        }

        /// <summary>
        /// Same fallback as WritePersistentVariable: any failure yields a default-constructed
        /// result; the exception is logged with the key and deployment.
        /// </summary>
        public ServiceResponseResult UnwritePersistentVariable(string profileName, string deploymentId, Guid domain, string key)
        {
            var retval = new ServiceResponseResult();
            try
            {
                var request = new ServiceRequestUnwritePersistentVariable()
                {
                    ProfileName = profileName,
                    DeploymentId = deploymentId,
                    Key = key,
                    Domain = domain
                };

                ServiceResponseResult temp;
                if (ServiceLayer.Request(request, out temp))
                {
                    retval = temp;
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error(
                    "Error sending message to delete persistent variable " + key + " for deployment " + deploymentId, ex);
            }
            return retval;
        }

        /// <summary>
        /// Fails soft like the other wrappers: a failed or throwing request returns an empty
        /// response object rather than null.
        /// </summary>
        public ServiceResponseReadCloudLabels ReadCloudLabels()
        {
            var retval = new ServiceResponseReadCloudLabels();
            try
            {
                var request = new ServiceRequestReadCloudLabels();

                ServiceResponseReadCloudLabels temp;
                if (ServiceLayer.Request(request, out temp))
                {
                    retval = temp;
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error reading cloud labels.", ex);
            }
            return retval;
        }

        /// <summary>
        /// Unlike the write and delete wrappers, the profile name is fixed here instead of taken
        /// from the caller.
        /// </summary>
        public ServiceResponseReadPersistentVariables ReadPersistentVariables(string deploymentId)
        {
            var retval = new ServiceResponseReadPersistentVariables();
            try
            {
                var request = new ServiceRequestReadPersistentVariables()
                {
                    ProfileName = "",
                    DeploymentId = deploymentId
                };

                ServiceResponseReadPersistentVariables temp;
                if (ServiceLayer.Request(request, out temp))
                {
                    retval = temp;
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error reading persistent variables.", ex);
            }
            return retval;
        }


        /// <summary>
        /// Enum.TryParse is case-sensitive here and also accepts numeric strings; a null or
        /// unrecognized status string maps to Unlicensed.
        /// </summary>
        public LicenseManagerLicenseState LicenseState
        {
            get
            {
                LicenseManagerLicenseState result;
                if (!Enum.TryParse(DeviceStatus.LicenseState, out result))
                {
                    result = LicenseManagerLicenseState.Unlicensed;
                }

                return result;
            }
        }

        /// <summary>
        /// Read and written under the lock so threads other than the one setting it observe the
        /// current value; only derived classes can set it.
        /// </summary>
        public bool IsShuttingDown
        {
            get {
                lock (_lock) {
                    return _isShuttingDown;
                }
            }
            protected set {
                lock (_lock) {
                    _isShuttingDown = value;
                }
            }
        }



        /// <summary>
        /// Splits at the first '=' only. For example, "mode" gives ("mode", null), "mode=" gives
        /// ("mode", ""), and "a=b=c" gives ("a", "b=c"). A null arg throws NullReferenceException.
        /// </summary>
        protected static KeyValuePair<string, string> ArgToKeyValue(string arg)
        {
            int idx;

            idx = arg.IndexOf('=');
            if (idx < 0) {
                return new KeyValuePair<string, string>(arg, null);
            }

            return new KeyValuePair<string, string>(
                arg.Substring(0, idx),
                idx + 1 < arg.Length ? arg.Substring(idx + 1) : string.Empty
            );
        }

        /// <summary>
        /// A bare flag without '=' has a null value and falls to the default case, so "fullscreen"
        /// yields null with a warning, not true. "x=YES" lower-cases to "yes" and yields true.
        /// </summary>
        protected static bool? ArgToBool(string arg)
        {
            bool? result;

            try
            {
                var temp = ArgToKeyValue(arg);

                string lr;
                if (temp.Value != null) {
                    lr = temp.Value.ToLower();
                }
                else {
                    lr = null;
                }

                // A switch on a null string matches no case label and goes to default.
                switch (lr)
                {
                    case "true":
                    case "yes":
                    case "1":
                    case "y":
                        result = true;
                        break;
                    case "false":
                    case "no":
                    case "0":
                    case "n":
                        result = false;
                        break;
                    default:
                        Logging.Logger.Warn("Did not understand command-line argument \"" + arg + "\". Ignoring value.");
                        result = null;
                        break;
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Warn("Did not understand command-line argument \"" + arg + "\".", e);
                result = null;
            }

            return result;
        }



        /// <summary>
        /// Derived overrides must call the base, or unhandled exceptions on the domain will not be
        /// logged.
        /// </summary>
        protected virtual void OnLoggingAvailable()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// Embeds the local time and the English name of the current culture, so the message varies
        /// by machine and moment.
        /// </summary>
        protected virtual string ApplicationStartingMessage {
            get {
                return "Starting application \"" + ApplicationProductName + "\", version " +
                       Forms.ApplicationVersion + " at " + DateTime.Now + " using " +
                       System.Globalization.CultureInfo.CurrentCulture.EnglishName + ".";
            }
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            HandleUnhandledException(e);
        }

        /// <summary>
        /// ExceptionObject need not be an Exception, hence the two branches; the empty catch keeps
        /// a logging failure from throwing out of the unhandled-exception handler.
        /// </summary>
        protected virtual void HandleUnhandledException(UnhandledExceptionEventArgs e)
        {
            try
            {
                var exception = e.ExceptionObject as Exception;
                if (exception != null)
                {
                    Logging.Logger.Error("Unhandled exception on current domain.", exception);
                }
                else
                {
                    Logging.Logger.Error("Unhandled exception on current domain. Non-exception object: " +
                                         e.ExceptionObject);
                }
            }
            catch
            {
                // Nothing.
            }
        }



        public IntPtr GetContentPlayerMonitorWindowHandle()
        {
            return ContentPlayerUtil.GetContentPlayerMonitorWindowHandle(ContentPlayerMonitorWindowClassPrefix);
        }

        protected void InitializeIpcMessageReceiver(string pipeName)
        {
            // Only the first call creates the receiver; later calls, even with a different pipe
            // name, are ignored. The handler is attached before Open so no request arrives
            // unhandled.
            if (_ipcMessageReceiver == null) {
                _ipcMessageReceiver = new MessageReceiver<PlayerRequest, PlayerResponse, PlayerResponseFailure>(pipeName);
                _ipcMessageReceiver.RequestReceived += ServerPipe_RequestReceived;
                _ipcMessageReceiver.Open();
            }
        }

        /// <summary>
        /// Throws InvalidOperationException unless both InitializeServiceMessageSender and
        /// InitializeIpcMessageReceiver have already run. It returns the result of the listener
        /// request.
        /// </summary>
        protected bool RegisterWithService()
        {
            ContentPlayerServiceMessageSender messageSender;
            string messageReceiverName;
            lock (_lock) {
                // ServiceLayer takes the same lock again; Monitor locks are reentrant, so this
                // does not deadlock.
                messageSender = ServiceLayer;
                if (messageSender == null) throw new InvalidOperationException("RegisterWithService: Message sender was null.");
                if (_ipcMessageReceiver == null) throw new InvalidOperationException("RegisterWithService: Message receiver was null.");
                messageReceiverName = _ipcMessageReceiver.PipeName;
            }

            var request = new ServiceRequestChangeListener()
            {
                IsListening = true,
                PipeName = messageReceiverName
            };

            return messageSender.Request<ServiceResponseSuccess>(request);
        }

        /// <summary>
        /// Takes the receiver out under the lock, sends the unregister request without waiting for
        /// it, then disposes the receiver. Call this before DisposeServiceMessageSender; otherwise
        /// the sender is already null, the unregister is skipped, and only an error is logged.
        /// </summary>
        protected void DisposeIpcMessageReceiver() {
            MessageReceiver<PlayerRequest, PlayerResponse, PlayerResponseFailure> ipcMessageReceiver = null;
            ContentPlayerServiceMessageSender messageSender;
            lock (_lock) {
                ipcMessageReceiver = _ipcMessageReceiver;
                _ipcMessageReceiver = null;
                messageSender = ServiceLayer;
            }

            if (ipcMessageReceiver != null) {
                if (messageSender == null) {
                    Logging.Logger.Error("DisposeIpcMessageReceiver: ServiceLayer was null.");
                } else {

                    var request = new ServiceRequestChangeListener() {
                        IsListening = false,
                        PipeName = ipcMessageReceiver.PipeName
                    };

                    messageSender.RequestAsync<ServiceResponseSuccess>(request);
                }

                // Disposal happens whether or not the unregister request could be sent.
                ipcMessageReceiver.Dispose();
            }
        }

        /// <summary>
        /// Command requests always get a success response regardless of what TryExecuteCommand
        /// returns. All other requests take their response from HandlePlayerRequest, and in both
        /// cases the callback and its argument are passed back on the event args.
        /// </summary>
        void ServerPipe_RequestReceived(object sender, RequestReceivedEventArgs<PlayerRequest, PlayerResponse> e)
        {
            if (e.Request is PlayerRequestCommandReceived commandReceived) {
                Action<object> callback;
                object callbackArg;

                TryExecuteCommand(commandReceived.PlayerCommand, out callback, out callbackArg);

                e.Response = new PlayerResponseSuccess();
                e.Callback = callback;
                e.CallbackArg = callbackArg;
            }
            else {
                Action<object> callback;
                object callbackArg;

                e.Response = HandlePlayerRequest(e.Request, out callback, out callbackArg);
                e.Callback = callback;
                e.CallbackArg = callbackArg;
            }
        }

        /// <summary>
        /// The base implementation handles no command: it returns false and supplies no callback.
        /// </summary>
        protected virtual bool TryExecuteCommand(PlayerCommand pc, out Action<object> callback, out object callbackArg)
        {
            callback = null;
            callbackArg = null;

            return false;
        }

        /// <summary>
        /// The base implementation answers every request with success and no callback.
        /// </summary>
        protected virtual PlayerResponse HandlePlayerRequest(PlayerRequest request, out Action<object> callback,
            out object callbackArg)
        {
            callback = null;
            callbackArg = null;

            return new PlayerResponseSuccess();
        }


        /// <summary>
        /// Looks up a top-level window by class and title, then passes the handle, which is zero
        /// when no window matches, to the handle-based overload.
        /// </summary>
        protected static void FocusApplication(string className, string windowName)
        {
            var handle = User32.FindWindow(className, windowName);
            FocusApplication(handle);
        }
    }

    /// <summary>
    /// Tries to create and initially own a named mutex; IsOurInstance is true when this object
    /// created it. Dispose releases ownership, and it has to run on the constructing thread because
    /// that thread owns the mutex.
    /// </summary>
    public abstract class BaseSynchronizer : IDisposable
    {
        Mutex _mutex;

        protected BaseSynchronizer(string mutexName)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Getting mutex for " + mutexName);
            }
            IsOurInstance = TryGetMutex(mutexName, out _mutex);
        }

        bool TryGetMutex(string mutexName, out Mutex mutex)
        {
            // The prefix check ignores case, so a name that already starts with "local\" is not
            // prefixed twice. The Local namespace scopes the mutex to the current session.
            if (!mutexName.StartsWith(@"Local\", StringComparison.CurrentCultureIgnoreCase)) {
                mutexName = @"Local\" + mutexName;
            }

            bool result;
            try
            {
                // When the mutex already exists, createdNew comes back false and the
                // initial-ownership request is not granted, so result is false.
                mutex = new Mutex(true, mutexName, out result);
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error creating mutex for " + mutexName + ".", e);
                mutex = null;
                // A creation error counts as owning the instance, so the caller proceeds as the
                // first one; with mutex null, disposal has nothing to release.
                result = true;
            }

            return result;
        }

        public bool IsOurInstance { get; }

        // For transition purposes only due to renaming. Hmm. Another option
        // would've been to make this the standard disposable pattern "Dispose",
        // but that has been too long abused in many of the other tools.
        public bool IsAlreadyOpen => !IsOurInstance;

        /// <summary>
        /// Dispose(false) leaves the mutex alone. ReleaseMutex throws when called from a thread
        /// that does not own the mutex, and finalizers run on their own thread.
        /// </summary>
        ~BaseSynchronizer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Calls <see cref="Dispose(bool)"/> with a <c>true</c> argument, then
        /// calls <see cref="GC.SuppressFinalize"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When overridden in a derived class, releases managed and unmanaged
        /// resources. Overriders must be sure to call the base implementation
        /// when the <paramref name="disposing"/> argument is <c>true</c> and
        /// should also implement a finalizer (sometimes referred to as a
        /// destructor) to handle the case of disposing being <c>false</c>.
        /// </summary>
        /// <param name="disposing">True if disposing; false if finalizing.</param>
        protected virtual void Dispose(bool disposing) {
            // Only explicit disposal releases the mutex.
            if (disposing)
            {
                DisposeMutex();
            }
        }

        /// <summary>
        /// Nulling the field first makes repeated calls harmless. Release happens only when this
        /// instance acquired the mutex, since releasing one it never owned would throw.
        /// </summary>
        void DisposeMutex()
        {
            var mutex = _mutex;
            _mutex = null;
            if (mutex != null)
            {
                if (IsOurInstance) {
                    mutex.ReleaseMutex();
                }
                mutex.Dispose();
            }
        }
    }

    /// <summary>
    /// The mutex name is derived from the entry assembly's GUID, so each application allows one
    /// configuration dialog per session.
    /// </summary>
    public class ConfigurationDialogSynchronizer : BaseSynchronizer
    {
        public ConfigurationDialogSynchronizer() : base("Config-" + Forms.EntryAssemblyGuid)
        {
        }
    }
}
