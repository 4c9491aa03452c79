/*
 * Reports and toggles the running state of one named Windows service. UpdateStatus queries
 * ServiceController, stores the existence, control and running flags under a lock, and then raises
 * StatusChanged. ToggleServiceRunning flips the cached state, either through an elevated "net
 * start/stop" process when UAC is required or directly through ServiceController. It then waits
 * for the target status, reports any failure as an event, and always finishes with UpdateStatus.
 * All events are raised on the calling thread; the properties read the flags under the same lock.
 */
namespace ZalvaTro.WpfBridge {

	using System.ComponentModel;
	using System.Diagnostics;
	using System.ServiceProcess;
	using ContentManager.Util;
	using ZalvaTro.ContentPlayerShared;

	#region Public classes

	public class PlayerServiceModel {

		#region Constants

		/// <summary>
		/// These are the Win32 codes for an operation the user cancelled and for a service that
		/// does not exist.
		/// </summary>
		private const int ERROR_CANCELLED = 1223;
		private const int ERROR_SERVICE_DOES_NOT_EXIST = 1060;

		#endregion

		#region Construction

		public PlayerServiceModel ( string serviceName )
		{
			this._serviceName = serviceName;
		}

		#endregion

		#region Public methods

		public void UpdateStatus ( )
		{
			bool serviceExists;
			bool canControlService;
			ServiceControllerStatus status;

			// If the controller cannot be constructed, or Status reports that the service does not
			// exist, the service counts as not existing. If Status throws for any other reason, the
			// service counts as existing but not controllable. In all cases it is reported as stopped.
			try {
				using (var controller = new ServiceController(this._serviceName)) {
					serviceExists = true;

					try {
						status = controller.Status;
						canControlService = true;
					}
					catch (InvalidOperationException ex) when (ex.InnerException is Win32Exception { NativeErrorCode: ERROR_SERVICE_DOES_NOT_EXIST }) {
						status = ServiceControllerStatus.Stopped;
						serviceExists = false;
						canControlService = false;
					}
					catch {
						status = ServiceControllerStatus.Stopped;
						canControlService = false;
					}
				}
			}
			catch {
				status = ServiceControllerStatus.Stopped;
				serviceExists = false;
				canControlService = false;
			}

			lock (this._lock) {
				this._serviceExists = serviceExists;
				this._canControlService = canControlService;
				this._isServiceRunning = status == ServiceControllerStatus.Running;
			}

			this.OnStatusChanged(EventArgs.Empty);
		}

		public void ToggleServiceRunning ( )
		{
			bool wantStart;
			String? errorMessage;

			lock (this._lock) {
				// A second call while a toggle is in progress returns at once, so only one toggle
				// runs at a time.
				if (this._isTogglingService)
					return;

				this._isTogglingService = true;
				// The direction comes from the cached status, so before any UpdateStatus call
				// _isServiceRunning is false and the toggle starts the service.
				wantStart = !this._isServiceRunning;
			}

			this.OnIsTogglingServiceChanged(EventArgs.Empty);

			errorMessage = null;

			try {
				// The wait is skipped when the user cancelled elevation; if the status is not
				// reached within 5 seconds, WaitForStatus throws, and the exception message
				// becomes errorMessage.
				if (ToggleService(wantStart)) {
					using var controller = new ServiceController(this._serviceName);
					var targetStatus = wantStart ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
					controller.WaitForStatus(targetStatus, TimeSpan.FromSeconds(5));
				}
			}
			catch (Exception ex) {
				errorMessage = ex.Message;
			}
			finally {

				// The order is: clear the flag, notify, report any error, then refresh status, so
				// listeners see the final service state last.
				lock (this._lock) {
					this._isTogglingService = false;
				}

				this.OnIsTogglingServiceChanged(EventArgs.Empty);

				if (errorMessage != null)
					this.OnToggleServiceError(new FieldEventArgs<string>(errorMessage));

				this.UpdateStatus();
			}
		}

		private bool ToggleService ( bool wantStart )
		{
			var succeeded = true;

			try {
				if (WindowsUtils.IsUacRequired) {
					// Double quotes are removed so the name stays within the single quoted
					// argument; a null name becomes empty.
					var safeServiceName = (this._serviceName ?? string.Empty).Replace("\"", string.Empty);
					var arguments = (wantStart ? "start" : "stop") + " \"" + safeServiceName + "\"";

					var process = new Process();
					process.StartInfo = WindowsUtils.NewElevatedProcessInfo("net", arguments);
					process.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
					process.Start();

					// If the process runs longer than 30 seconds, or exits with a non-zero code,
					// an exception is raised, which ToggleServiceRunning turns into an error
					// event.
					if (!process.WaitForExit(30000))
						throw new InvalidOperationException("Service controller did not respond in a reasonable amount of time.");

					if (process.ExitCode != 0)
						throw new InvalidOperationException("Service controller could not complete the operation. Exit code: " + process.ExitCode);
				}
				else {
					using var controller = new ServiceController(this._serviceName);

					if (wantStart) {
						controller.Start();
					}
					else
						controller.Stop();
				}
			}
			catch (Win32Exception ex1) {
				// Only a cancelled elevation prompt is absorbed; any other Win32 error propagates
				// to the caller's catch.
				if (ex1.NativeErrorCode == ERROR_CANCELLED) {
					// The user canceled the elevation prompt.
					succeeded = false;
				}
				else
					throw;
			}

			return succeeded;
		}

		#endregion

		#region Events

		public event EventHandler? StatusChanged;

		protected virtual void OnStatusChanged ( EventArgs e )
		{
			this.StatusChanged?.Invoke(this, e);
		}

		public event EventHandler? IsTogglingServiceChanged;

		protected virtual void OnIsTogglingServiceChanged ( EventArgs e )
		{
			this.IsTogglingServiceChanged?.Invoke(this, e);
		}

		public event EventHandler<FieldEventArgs<string>>? ToggleServiceError;

		protected virtual void OnToggleServiceError ( FieldEventArgs<String> e )
		{
			this.ToggleServiceError?.Invoke(this, e);
		}

		#endregion

		#region Public properties

		public bool ServiceExists {
			get {
				lock (this._lock) {
					return this._serviceExists;
				}
			}
		}

		public bool CanControlService {
			get {
				lock (this._lock) {
					return this._canControlService;
				}
			}
		}

		public bool IsServiceRunning {
			get {
				lock (this._lock) {
					return this._isServiceRunning;
				}
			}
		}

		public bool IsTogglingService {
			get {
				lock (this._lock) {
					return this._isTogglingService;
				}
			}
		}

		#endregion

		#region Private variables

		private readonly String _serviceName;
		private bool _serviceExists;
		private bool _canControlService;
		private bool _isServiceRunning;
		private bool _isTogglingService;
		private readonly Object _lock = new();

		#endregion

	} // end class

	#endregion

} // end namespace
