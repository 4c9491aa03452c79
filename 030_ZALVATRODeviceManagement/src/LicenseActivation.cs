using System;
using System.Threading.Tasks;

namespace ZALVATRO.DeviceManagement
{
    /// <summary>
    /// Activates a licence for a <see cref="LicenseActivationOperation"/>. The activator completes the
    /// operation (SetSuccess or SetFailure) when the attempt has ended; it may do so later, from
    /// another thread.
    /// </summary>
    public interface ILicenseActivator
    {
        void Activate(LicenseActivationOperation op);

        /// <summary>
        /// The licence was activated with no operation of this activator pending (e.g. the device
        /// activated itself by its hardware ID).
        /// </summary>
        event EventHandler ActivatedWithoutOperation;
    }

    /// <summary>
    /// One request to activate a licence: a legacy licence key, or a cloud activation with an
    /// invite code (an empty invite code asks for activation by the device's hardware ID). Callers
    /// await <see cref="Task"/>, which faults with the reason when activation fails.
    /// </summary>
    public class LicenseActivationOperation
    {
        private readonly TaskCompletionSource<bool> _completion
            = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        private LicenseActivationOperation(string? legacyLicenseKey, string? inviteCode)
        {
            LegacyLicenseKey = legacyLicenseKey;
            InviteCode = inviteCode;
        }

        public static LicenseActivationOperation CreateLegacy(string licenseKey)
        {
            return new LicenseActivationOperation(licenseKey, null);
        }

        public static LicenseActivationOperation CreateCloud(string inviteCode)
        {
            return new LicenseActivationOperation(null, inviteCode);
        }

        public string? LegacyLicenseKey { get; }

        public string? InviteCode { get; }

        public Task Task => _completion.Task;

        /// <summary>
        /// Only the first SetSuccess or SetFailure counts.
        /// </summary>
        public void SetSuccess()
        {
            _completion.TrySetResult(true);
        }

        public void SetFailure(Exception error)
        {
            _completion.TrySetException(error ?? throw new ArgumentNullException(nameof(error)));
        }
    }
}

namespace ZALVATRO.DeviceManagement.Interface
{
    /// <summary>
    /// How an activation attempt ended: the licence was activated, the cloud refused it, or the
    /// attempt itself failed.
    /// </summary>
    public enum LicenseActivationResultKind
    {
        Success,
        Fail,
        Error
    }
}
