/*
 * Handles license activation for the About dialog. An operation carrying a legacy key is installed
 * through the controller's legacy license and then completed as a success or a failure. An
 * operation with no such key is failed at once, and each path ends in a SetSuccess or SetFailure
 * call on the operation.
 */
using System;
using ZALVATRO.BaseLicensing;
using ZALVATRO.DeviceManagement;
using static Logging;

namespace ContentManager.UI.Opening
{
    class AboutFormLicenseActivator : ILicenseActivator
    {
        readonly MainFormController _controller;

        public AboutFormLicenseActivator(MainFormController controller)
        {
            _controller = controller ?? throw new ArgumentNullException(nameof(controller));
        }

        protected virtual void OnActivatedWithoutOperation(EventArgs e)
        {
            // With no subscribers, the null-conditional call does nothing.
            ActivatedWithoutOperation?.Invoke(this, e);
        }

        public event EventHandler ActivatedWithoutOperation;

        public void Activate(LicenseActivationOperation op)
        {
            if (!string.IsNullOrEmpty(op.LegacyLicenseKey))
            {
                ActivateLegacyLicense(op);
                return;
            }

            op.SetFailure(new Exception(
                "Cloud license activation not currently supported in About dialog."));
        }

        void ActivateLegacyLicense(LicenseActivationOperation op)
        {
            try
            {
                LegacyLicenseInstallResult result =
                    _controller.LegacyLicense.InstallLicense(
                        op.LegacyLicenseKey);

                // Only Invalid fails, and it uses the install result's message. Valid and every
                // other state count as success.
                switch (result.LicenseState)
                {
                    case LegacyLicenseState.Invalid:
                        op.SetFailure(new Exception(result.MessageBody));
                        break;

                    case LegacyLicenseState.Valid:
                        op.SetSuccess();
                        break;

                    default:
                        op.SetSuccess();
                        break;
                }
            }
            catch (Exception error)
            {
                // The exception is logged in full, but the operation receives only a generic
                // message.
                Logger.Error("Unexpected error activating legacy license.",
                    error);
                op.SetFailure(new Exception(
                    "An internal error occurred. See log for details."));
            }
        }
    }
}
