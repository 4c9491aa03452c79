/*
 * Activates the cloud license once, with at most three tries. Run starts at once when a network is
 * available. Otherwise it subscribes to the system network-availability event and starts on the
 * first "available" notice. BeginAttempts reads an invite code and then calls TryToActivate, with
 * growing delays, until a result is not an error, the tries run out or the object is disposed.
 * Disposal is checked before each try, and it detaches the network handler.
 */
using ContentManager.Util;
using ZalvaTro.Base;
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using ZALVATRO.DeviceManagement.Interface;

namespace ZALVATRO.ContentPlayerTasks
{
	class CloudActivationAttempt : IDisposable
	{
		/// <summary>
		/// With the delays from RetryDelay (0, 10 and 30 seconds), the third try starts at least 40
		/// seconds after the first.
		/// </summary>
		private const int MaxFailures = 3;

		private readonly ServiceLicenseManager _serviceLicenseManager;

		public CloudActivationAttempt(ServiceLicenseManager serviceLicenseManager) {
			_serviceLicenseManager = serviceLicenseManager ?? throw new ArgumentNullException(nameof(serviceLicenseManager));
		}

		public void Run() {
			if (IsDisposed) return;

			// Network state is checked only once here; if the network is down, the handler below
			// does the start later.
			if (NetworkInterface.GetIsNetworkAvailable()) {
				BeginAttempts();
			} else {
				if (Logging.IsDebugEnabled) Logging.Logger.Debug($"Initial cloud activation: waiting for network to become available.");
				NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
			}
		}

		/// <summary>
		/// Notices of the network going away are ignored. On the first "available" notice the
		/// handler detaches itself before starting, so a later notice cannot begin a second run of
		/// attempts.
		/// </summary>
		private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e) {
			if (IsDisposed) return;

			if (e.IsAvailable) {
				if (Logging.IsDebugEnabled) Logging.Logger.Debug($"Initial cloud activation: network is available.");
				UnhookNetworkEvent();
				BeginAttempts();
			}
		}

		private async Task BeginAttempts() {
			// If the finder finds an invite code, it is used instead of hardware-ID activation,
			// and after a success the finder is asked to delete the file.
			string oldInviteCodeFile = System.IO.Path.Combine(Paths.LocalCloudPath, "InviteCode.txt");
			var inviteCodeFinder = new InviteCodeFinder(oldInviteCodeFile);
			inviteCodeFinder.Initialize();
			Logging.LogAdmin(string.IsNullOrEmpty(inviteCodeFinder.InviteCode)
				? "Attempting to activate via hardware ID."
				: "Found invite code in config file. Activating.");
			bool success = false;
			// The loop ends on the first non-error result, on disposal, or after MaxFailures
			// tries. For example, two errors and then a success gives three attempts, with waits
			// of 0, 10 and 30 seconds.
			for (int failCount = 0; (!IsDisposed && !success && failCount < MaxFailures); ++failCount) {
				if (Logging.IsDebugEnabled) Logging.Logger.Debug($"Activation attempt {failCount + 1}.");
				await WaitBeforeAttempting(failCount);
				var result = await TryToActivate(inviteCodeFinder);
				// Any result kind other than Error counts as done, so those kinds are never
				// retried.
				success = (result.Kind != LicenseActivationResultKind.Error);
			}
			if (success) inviteCodeFinder.DeleteFile();
			if (Logging.IsDebugEnabled) {
				if (IsDisposed) Logging.Logger.Debug($"Activation operation canceled.");
				else if (success) Logging.Logger.Debug($"Activation operation completed.");
				else Logging.Logger.Debug($"Activation operation abandoned after too many failures.");
			}
		}

		private async Task WaitBeforeAttempting(int failCount) {
			var delay = RetryDelay(failCount);
			if (delay > TimeSpan.Zero) await Task.Delay(delay);
		}

		/// <summary>
		/// A failCount of 0 gives no wait, 1 gives 10 seconds, and any higher count gives 30
		/// seconds.
		/// </summary>
		private TimeSpan RetryDelay(int failCount) {
			switch (failCount) {
				case 0: return TimeSpan.Zero;
				case 1: return TimeSpan.FromSeconds(10);
				default: return TimeSpan.FromSeconds(30);
			}
		}

		/// <summary>
		/// An exception is logged and turned into an Error result, so a throwing call uses up one
		/// attempt instead of ending the loop.
		/// </summary>
		private async Task<LicenseActivationResult> TryToActivate(InviteCodeFinder inviteCodeFinder) {
			try {
				return string.IsNullOrEmpty(inviteCodeFinder.InviteCode)
					? await _serviceLicenseManager.ActivateCloudLicenseUsingHardwareNumbers()
					: await _serviceLicenseManager.ActivateCloudLicenseUsingInviteCode(inviteCodeFinder.InviteCode);
			} catch (Exception ex) {
				Logging.Logger.Error(string.IsNullOrEmpty(inviteCodeFinder.InviteCode)
					? "Error activating via hardware ID."
					: "Error activating via invite code.", ex);
				return LicenseActivationResult.CreateError(ex.Message);
			}
		}

		public bool IsDisposed { get; private set; }

		~CloudActivationAttempt() {
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			System.Diagnostics.Debug.Assert(disposing, "CloudActivationAttempt: disposing is false.");
			if (IsDisposed) return;
			// NetworkChange is a static event source, so it keeps a reference to this handler
			// until the handler is removed.
			if (disposing) UnhookNetworkEvent();
			IsDisposed = true;
		}

		private void UnhookNetworkEvent() {
			NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
		}
	}
}
