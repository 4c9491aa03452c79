using System;
using ZALVATRO.DeviceManagement;

namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// The player's activator: the service holds the licence, so a cloud activation is sent to it as a command, and the
    /// service's answer (PlayerRequestLicenseActivationResult) completes the pending operation. An answer with none
    /// pending, after the player asked for a hardware-ID activation itself, is an activation without operation. Legacy
    /// keys can't be validated, so they are refused.
    /// </summary>
    internal class LicenseActivator : ILicenseActivator
    {
        private readonly ContentPlayerCore _core;
        private readonly object _lock = new object();
        private LicenseActivationOperation _pending;

        public LicenseActivator(ContentPlayerCore core)
        {
            _core = core ?? throw new ArgumentNullException(nameof(core));
        }

        public event EventHandler ActivatedWithoutOperation;

        public void Activate(LicenseActivationOperation op)
        {
            if (op == null)
            {
                throw new ArgumentNullException(nameof(op));
            }
            if (!string.IsNullOrEmpty(op.LegacyLicenseKey))
            {
                op.SetFailure(new NotSupportedException("Legacy license keys cannot be validated. Activate with an invite code instead."));
                return;
            }
            lock (_lock)
            {
                _pending = op;
            }
            _core.ActivateCloudLicense(op.InviteCode ?? string.Empty);
        }

        public void HandleLicenseActivationResult(bool success, string errorMessage)
        {
            LicenseActivationOperation op;
            lock (_lock)
            {
                op = _pending;
                _pending = null;
            }
            if (op == null)
            {
                if (success)
                {
                    ActivatedWithoutOperation?.Invoke(this, EventArgs.Empty);
                }
            }
            else if (success)
            {
                op.SetSuccess();
            }
            else
            {
                op.SetFailure(new Exception(errorMessage));
            }
        }
    }
}
