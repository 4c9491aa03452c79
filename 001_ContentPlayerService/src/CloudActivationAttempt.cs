/*
 * Activates a cloud license with an invite code read from a file in the local cloud folder, or
 * with hardware numbers when no code is found, making up to three attempts. Run starts the
 * attempts at once if the network is up. Otherwise it subscribes to the system
 * network-availability event and starts them on the first report that the network is available,
 * unhooking the handler before it starts. Disposing sets a flag that Run, the handler and the
 * retry loop all check, so it stops the wait for the network and ends the loop before its next
 * attempt. The invite code file is deleted only after an attempt succeeds.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace ContentPlayerService
{
    internal class CloudActivationAttempt : IDisposable
    {
        public CloudActivationAttempt(ServiceLicenseManager serviceLicenseManager)
        {
            _serviceLicenseManager = serviceLicenseManager ?? throw new ArgumentNullException(nameof(serviceLicenseManager));
        }

        /// <summary>
        /// A disposed instance does nothing. The returned attempt task is not awaited, so Run
        /// returns before activation finishes.
        /// </summary>
        public void Run()
        {
            if (IsDisposed)
            {
                return;
            }

            // If the network is already available, we can go ahead and try to activate...
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                BeginAttempts();
                return;
            }

            // Just in case this server doesn't have a network connection yet... We wait for
            // the network to come up before trying to connect.
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Initial cloud activation: waiting for network to become available.");
            }

            // The handler is removed either by the handler itself once the network is reported
            // available, or by Dispose(true).
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            // Reports of the network going down are ignored, and the handler stays hooked for the
            // next report.
            if (e.IsAvailable)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Initial cloud activation: network is available.");
                }

                // Unhooking before starting means a later change in availability cannot start a
                // second set of attempts.
                UnhookNetworkEvent();
                BeginAttempts();
            }
        }

        private async Task BeginAttempts()
        {
            // The finder is initialized once, so every retry uses the same choice between invite
            // code and hardware ID.
            string inviteCodeFilePath = Path.Combine(Paths.LocalCloudPath, "InviteCode.txt");
            var inviteCodeFinder = new InviteCodeFinder(inviteCodeFilePath);
            inviteCodeFinder.Initialize();
            Logging.LogAdmin(inviteCodeFinder.HasInviteCode ? "Found invite code in config file. Activating." : "Attempting to activate via hardware ID.");

            bool success = false;
            // The loop ends on dispose, on the first success or after three attempts. Any result
            // kind other than Error counts as success.
            for (int failCount = 0; !IsDisposed && !success && failCount < 3; ++failCount)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug($"Activation attempt {failCount + 1}.");
                }

                // The waits before attempts 1, 2 and 3 are 0, 10 and 30 seconds, so a run that is
                // abandoned spends about 40 seconds waiting, plus the activation calls.
                await WaitBeforeAttempting(failCount);
                var result = await TryToActivate(inviteCodeFinder);
                success = (result.Kind != LicenseActivationResultKind.Error);
            }

            if (success)
            {
                // If all attempts fail, the code file stays on disk and can be used by a later
                // run.
                inviteCodeFinder.DeleteFile();
            }

            if (Logging.IsDebugEnabled)
            {
                if (IsDisposed)
                {
                    Logging.Logger.Debug("Activation operation canceled.");
                }
                else if (success)
                {
                    Logging.Logger.Debug("Activation operation completed.");
                }
                else
                {
                    Logging.Logger.Debug("Activation operation abandoned after too many failures.");
                }
            }
        }

        private async Task WaitBeforeAttempting(int failCount)
        {
            var delay = RetryDelay(failCount);
            if (delay > TimeSpan.Zero)
            {
                await Task.Delay(delay);
            }
        }

        /// <summary>
        /// Trace: failCount 0 gives zero, and WaitBeforeAttempting then skips the delay. 1 gives 10
        /// seconds, and 2 or more gives 30 seconds. The loop never passes a value above 2.
        /// </summary>
        private TimeSpan RetryDelay(int failCount)
        {
            TimeSpan delay;

            switch (failCount)
            {
                case 0:
                    delay = TimeSpan.Zero;
                    break;
                case 1:
                    delay = TimeSpan.FromSeconds(10);
                    break;
                default:
                    delay = TimeSpan.FromSeconds(30);
                    break;
            }

            return delay;
        }

        /// <summary>
        /// Exceptions from the license manager are logged and turned into an Error result, so the
        /// retry loop counts them as a failed attempt instead of ending.
        /// </summary>
        private async Task<LicenseActivationResult> TryToActivate(InviteCodeFinder inviteCodeFinder)
        {
            LicenseActivationResult result;

            try
            {
                if (inviteCodeFinder.HasInviteCode)
                {
                    result = await _serviceLicenseManager.ActivateCloudLicenseUsingInviteCode(inviteCodeFinder.InviteCode);
                }
                else
                {
                    result = await _serviceLicenseManager.ActivateCloudLicenseUsingHardwareNumbers();
                }
            }
            catch (Exception exc)
            {
                Logging.Logger.Error(inviteCodeFinder.HasInviteCode ? "Error activating via invite code." : "Error activating via hardware ID.", exc);
                result = LicenseActivationResult.CreateError(exc.Message);
            }

            return result;
        }

        ~CloudActivationAttempt()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose path unhooks the static network event. Both paths set
        /// IsDisposed, which the running attempt checks.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    UnhookNetworkEvent();
                }

                IsDisposed = true;
            }
        }

        public bool IsDisposed { get; private set; }

        private void UnhookNetworkEvent()
        {
            NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
        }

        private readonly ServiceLicenseManager _serviceLicenseManager;
    }
}
