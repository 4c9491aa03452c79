/*
 * Checks whether a deployment target path can be reached and reports the outcome as a CheckResult
 * plus an error message. Local or mapped paths only need the directory to exist. Network paths are
 * probed by opening a connection with optional credentials and closing it again straight away.
 * Each probe runs on a thread-pool thread and is abandoned after 30 seconds. An instance wraps
 * this for one computer name, either synchronously or on a BackgroundWorker, storing the outcome
 * in _isConfigured and _errorMessage before IsConfiguredChanged is raised.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;

namespace ZalvaTro.Deploy
{
    public class DeploymentChecker : IDisposable
    {
        public enum CheckResult { Success, GeneralError, CredentialsError };

        /// <summary>
        /// Empty string if deploying to local machine.
        /// </summary>
        protected string _computerName;
        /// <summary>
        /// Success is the first enum member, so this field reads as Success and IsConfigured
        /// reports true until CheckIsConfigured has run.
        /// </summary>
        private CheckResult _isConfigured;
        private string _errorMessage;
        private BackgroundWorker _pathWorker;

        public string ComputerName { get { return _computerName; } }
        public bool IsConfigured { get { return _isConfigured == CheckResult.Success; } }
        /// <summary>
        /// Key = network path, Value = User name (Item1) and password (Item2)
        /// </summary>
        public IDictionary<string, Tuple<string, string>> CredentialsMap { get; set; }
        public string ErrorMessage { get { return _errorMessage; } }
        private IntPtr _ownerHandle = IntPtr.Zero;
        /// <summary>
        /// Passed as the window handle for the network connection; when it is zero, the connection
        /// flags become 0 instead of 8.
        /// </summary>
        public IntPtr OwnerHandle
        {
            get { return _ownerHandle; }
            set { _ownerHandle = value; }
        }

        public DeploymentChecker(String computerName)
        {
            _computerName = computerName;
        }

        /// <summary>
        /// Raised by the worker's completion handler, after CheckIsConfigured has already written
        /// _isConfigured and _errorMessage.
        /// </summary>
        public event EventHandler IsConfiguredChanged;
        protected virtual void OnIsConfiguredChanged()
        {
            IsConfiguredChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Define a method to dispose of the workers resources.
        /// </summary>
        private void DisposePathWorker()
        {
            if (_pathWorker != null)
            {
                BackgroundWorker worker = _pathWorker; // Take for disposal
                // The field is cleared before disposal so that a later CheckIsConfiguredAsync sees
                // null and can start a new worker.
                _pathWorker = null;
                worker.Dispose();
            }
        }

        /// <summary>
        /// Runs IsPathConfiguredForSignage on a thread-pool thread and blocks the caller for up to
        /// 30 seconds waiting for it, so a hanging network call cannot stall the caller
        /// indefinitely.
        /// </summary>
        public static CheckResult CheckPath(string path, IntPtr hwnd, string userName, string password, out string errorMessage)
        {
            var are = new AutoResetEvent(false);

            errorMessage = string.Empty;
            // Slots 2 to 5 are the inputs, slot 1 the result (GeneralError until written) and slot
            // 6 the message; the worker writes slots 1 and 6 under a lock on this same array, and
            // the caller locks it again before reading them.
            object[] state = { are, CheckResult.GeneralError, path, hwnd, userName, password, errorMessage };
            ThreadPool.QueueUserWorkItem(st =>
            {
                object[] state2 = (object[])st;
                CheckResult result = IsPathConfiguredForSignage((string)state2[2], (IntPtr)state2[3], (string)state2[4], (string)state2[5], out string errorMessage2);
                lock (state2)
                {
                    state2[1] = result;
                    state2[6] = errorMessage2;
                    ((AutoResetEvent)state2[0]).Set();
                }
            }, state);

            // On timeout the queued work item keeps running, and anything it later stores in the
            // array is not read; the caller gets GeneralError with a connection message.
            if (!are.WaitOne(TimeSpan.FromSeconds(30.0)))
            {
                errorMessage = "Unable to connect to the player machine using path \"" + path + "\".";
                return CheckResult.GeneralError;
            }

            lock (state)
            {
                errorMessage = (string)state[6];
                return (CheckResult)state[1];
            }
        }
        // http://msdn.microsoft.com/en-us/library/ff467563.aspx
        private static CheckResult IsPathConfiguredForSignage(string path, IntPtr hwnd, string userName, string password, out string errorMessage)
        {
            // Any path that reaches the catch block ends as GeneralError with the exception text
            // as errorMessage; only a successful connection or an existing local directory gives
            // Success, and only codes 86 or 5 give CredentialsError.
            var result = CheckResult.GeneralError;
            errorMessage = string.Empty;

            try
            {
                // No login is needed here, so the result depends only on whether the directory
                // exists.
                if (ContentManager.Util.IO.IsOnLocalHardwareOrMappedDrive(path))
                {
                    DirectoryInfo deploymentDir = new DirectoryInfo(path);
                    result = deploymentDir.Exists ? CheckResult.Success : CheckResult.GeneralError;
                    errorMessage = result == CheckResult.Success ? string.Empty : "The signage directory does not exist.";
                    return result;
                }
                Logging.Logger.Debug("Checking if path \"" + path + "\" is configured for signage. Will attempt to connect to the network location.");
                // With an empty LocalName the connection is made without assigning a drive letter;
                // it exists only to test access.
                NETRESOURCE nr = new NETRESOURCE
                {
                    RType = 1,
                    LocalName = string.Empty,
                    Provider = string.Empty,
                    RemoteName = path
                };
                int ret = Net.WNetAddConnection3(hwnd, nr, password, userName, (uint)(hwnd == IntPtr.Zero ? 0 : 8));
                if (ret != 0)
                {
                    Logging.Logger.Debug("An error occurred while checking path \"" + path + "\". Error code: " + ret);
                    // A cancelled request skips the error logging and falls through to the
                    // Win32Exception below, which the catch block also keeps out of the error log.
                    if (ret != 1223 /* ERROR_CANCELLED*/)
                    {
                        Logging.Logger.Error("Error accessing network drive, using the path \"" + path + "\".");

                        // If the extended error can be read, its code, provider and description
                        // are thrown as the message; otherwise the failure is logged and a
                        // Win32Exception for 1208 is thrown instead.
                        if (ret == 1208)
                        {
                            // ERROR_EXTENDED_ERROR
                            StringBuilder sysErrorBuffer = new StringBuilder(1024);
                            StringBuilder netErrorBuffer = new StringBuilder(1024);
                            int functionReturnValue = PInvoke.WNetGetLastError(out int extendedErrorCode, sysErrorBuffer, sysErrorBuffer.Capacity, netErrorBuffer, netErrorBuffer.Capacity);
                            if (functionReturnValue == 0)
                                throw new Exception("WNet extended error:\nCode: " + extendedErrorCode + "\nNetwork provider: \"" + netErrorBuffer + "\"\nDescription: \"" + sysErrorBuffer + "\"");
                            Logging.Logger.Error("WNetGetLastError failed with result " + functionReturnValue);
                        }
                        else if (ret == 86 || ret == 5 /* ERROR_ACCESS_DENIED */)
                        {
                            // This is the only path that returns CredentialsError.
                            Logging.Logger.Warn("Invalid credentials supplied for network location.");
                            return CheckResult.CredentialsError;
                        }
                    }

                    throw new Win32Exception(ret);
                }

                // The probe connection is removed at once, with force set to true, so the check
                // leaves no open connection behind.
                PInvoke.WNetCancelConnection2(path, 0, true);
                Logging.Logger.Debug("Path \"" + path + "\" is determined to be configured for signage.");

                result = CheckResult.Success;
            }
            catch (Exception e)
            {
                var win32Exception = e as Win32Exception;
                // Cancellation is the one failure that is not logged as an error; its message
                // still becomes errorMessage.
                if (win32Exception == null || win32Exception.NativeErrorCode != 1223)
                    Logging.Logger.Error("Unexpected exception.", e);

                errorMessage = e.Message;
                result = CheckResult.GeneralError;
            }

            return result;
        }

        public static CheckResult IsComputerNameConfiguredForSignage(string computerName, IntPtr hwnd, IDictionary<string, Tuple<string, string>> credentialsMap, out string errorMessage)
        {
            // A null or empty name selects the local player root; credentials are looked up by the
            // exact computed path string, so a map keyed by any other form of the path gives null
            // credentials.
            string path = string.IsNullOrEmpty(computerName) ? Paths.LocalContentPlayerRoot : Paths.NetworkedSignagePath(computerName);
            string userName = null;
            string password = null;
            if (credentialsMap != null && credentialsMap.ContainsKey(path))
            {
                Tuple<string, string> credentials = credentialsMap[path];
                userName = credentials.Item1;
                password = credentials.Item2;
            }
            return CheckPath(path, hwnd, userName, password, out errorMessage);
        }

        public static CheckResult IsMachineConfiguredForSignage(Machine machine, IntPtr hwnd, IDictionary<string, Tuple<string, string>> credentialsMap, out string errorMessage)
        {
            // Same credential lookup as for a computer name, but keyed by the machine's signage
            // path.
            string path = Deployment.SignagePath(machine);
            string userName = null;
            string password = null;
            if (credentialsMap != null && credentialsMap.ContainsKey(path))
            {
                Tuple<string, string> credentials = credentialsMap[path];
                userName = credentials.Item1;
                password = credentials.Item2;
            }
            return CheckPath(path, hwnd, userName, password, out errorMessage);
        }

        /// <summary>
        /// Asynchronously checks to see if the machine is deployable.
        /// </summary>
        public void CheckIsConfiguredAsync()
        {
            // A worker exists only while a check is in progress, so calls made during a running
            // check are ignored and raise no extra event.
            if (_pathWorker == null)
            {
                _pathWorker = new BackgroundWorker();
                _pathWorker.DoWork += new DoWorkEventHandler(PathWorker_DoWork);
                _pathWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(PathWorker_RunWorkerCompleted);
                _pathWorker.RunWorkerAsync();
            }
        }

        public void CheckIsConfigured()
        {
            // On the asynchronous path this runs on the worker thread; calling it directly updates
            // the fields but raises no IsConfiguredChanged.
            _isConfigured = IsComputerNameConfiguredForSignage(ComputerName, OwnerHandle, CredentialsMap, out string errorMessage);
            _errorMessage = errorMessage;
        }

        protected virtual void PathWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            CheckIsConfigured();
        }

        protected virtual void PathWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run returns before both the event and the worker disposal.
            if (e.Cancelled) return;
            // RunWorkerCompleted runs on the synchronization context captured by RunWorkerAsync,
            // so handlers run on the UI thread when the check was started from one.
            OnIsConfiguredChanged();
            DisposePathWorker();
        }

        public void Dispose()
        {
            DisposePathWorker();
        }
    }
}
