// Stand-in for the legacy licence of the licensing library (no part holds it): a licence check, so no licence is
// ever installed here. The licence stays Invalid, every key given to InstallLicense is refused, no demo is granted
// and no key or installation serial is made.
using System;

namespace ZALVATRO.BaseLicensing
{
    /// <summary>The state of the legacy licence, or of an attempt to install one.</summary>
    public enum LegacyLicenseState
    {
        /// <summary>No licence is installed, or the key given was refused.</summary>
        Invalid,
        /// <summary>A demo licence with days remaining.</summary>
        Demo,
        /// <summary>A full licence.</summary>
        Valid,
    }

    /// <summary>What an attempt to install a licence key gave.</summary>
    public class LegacyLicenseInstallResult
    {
        public LegacyLicenseInstallResult(LegacyLicenseState licenseState, string messageBody)
        {
            LicenseState = licenseState;
            MessageBody = messageBody;
        }

        public LegacyLicenseState LicenseState { get; }

        /// <summary>The text shown to the user about the result.</summary>
        public string MessageBody { get; }
    }

    /// <summary>The legacy licence of one product (resource).</summary>
    public class LegacyLicense
    {
        /// <summary>The authoring program's licence resource.</summary>
        public const string ResourceContentManager = "ContentManager";

        public LegacyLicense(string resource)
        {
            Resource = resource ?? throw new ArgumentNullException(nameof(resource));
        }

        public string Resource { get; }

        /// <summary>Always Invalid: no licence is installed.</summary>
        public LegacyLicenseState LicenseState => LegacyLicenseState.Invalid;

        /// <summary>Whether the licence has been looked at: always, as there is none to look for.</summary>
        public bool HasChecked => true;

        /// <summary>The licence state as shown to the user.</summary>
        public string LicenseStateDescription() => "License expired or invalid";

        /// <summary>The serial of this installation's licence; empty, as none is installed.</summary>
        public string InstallationSerial => string.Empty;

        /// <summary>Refuses the key: no licence can be installed.</summary>
        public LegacyLicenseInstallResult InstallLicense(string licenseKey)
        {
            return new LegacyLicenseInstallResult(LegacyLicenseState.Invalid,
                "The license key was not accepted.");
        }
    }
}
