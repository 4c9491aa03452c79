/*
 * Wraps a LegacyLicense for the content player resource. Construction checks the current license,
 * copies days left and the installation serial into the service's device settings, and logs the
 * serial. Activate installs a key, logs the resulting state, refreshes the device settings and
 * raises Activated with the result, or with null if installation threw. LicenseState maps the
 * library's state onto this manager's own enum, and Dispose releases the wrapped license.
 */
using ContentManager.DataModel;
using System;
using ZALVATRO.BaseLicensing;
using ZALVATRO.DeviceManagement;

namespace ContentPlayerService
{
	/// <summary>
	/// A class to manage the legacy license info.
	/// </summary>
	class LegacyLicenseManager : ILegacyLicenseManager, IDisposable
	{
		#region Fields

		private readonly ServiceMain _service;
		private readonly LegacyLicense _legacyLicense;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Read through _service on every access, so these always reflect the objects the service
		/// currently holds.
		/// </summary>
		private DeviceSettings DeviceSettings => _service.DeviceSettings;
		private DeviceStatus DeviceStatus => _service.DeviceStatus;

		public LegacyLicenseManagerLicenseState LicenseState
		{
			get
            {
				// A one-to-one mapping; a state outside the three handled values throws
				// ArgumentException instead of returning a default.
				switch (_legacyLicense.LicenseState)
                {
                    case LegacyLicenseState.DemoLicense: return LegacyLicenseManagerLicenseState.DemoLicense;
                    case LegacyLicenseState.NoLicense: return LegacyLicenseManagerLicenseState.NoLicense;
                    case LegacyLicenseState.ValidLicense: return LegacyLicenseManagerLicenseState.ValidLicense;
                }
                throw new ArgumentException(string.Format("Unknown {0} value: {1}", nameof(LegacyLicenseState), _legacyLicense.LicenseState));
            } 
		}

		#endregion Properties

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public LegacyLicenseManager(ServiceMain service)
		{
			_service = service ?? throw new ArgumentNullException(nameof(service));

			// Demo installation on an invalid certificate is turned off before the first check.
			_legacyLicense = new LegacyLicense(LegacyLicense.ResourceContentPlayer) { InstallDemoIfInvalidCertificate = false };
			// Must run before UpdateDeviceSettings, which writes nothing until HasChecked is true.
			_legacyLicense.CheckCurrent();
			UpdateDeviceSettings();

			LogInstallationSerial();
		}

		#endregion Constructor

		#region Methods

		private void LogInstallationSerial()
		{
			Logging.Logger.Info("Legacy installation serial: " + _legacyLicense.InstallationSerial);
		}

		private void UpdateDeviceSettings()
		{
			if (_legacyLicense.HasChecked)
			{
				// A demo license with 12 days left stores 12; a valid or missing license stores
				// -1.
				DeviceSettings.LicenseDaysLeft = (_legacyLicense.LicenseState == LegacyLicenseState.DemoLicense) ? _legacyLicense.DemoDaysRemaining : -1;
				DeviceSettings.LicenseInstallationSerial = _legacyLicense.InstallationSerial;
			}
		}

		#endregion Methods

		#region Events

		public event EventHandler<ContentManager.Util.FieldEventArgs<LegacyLicenseInstallResult>> Activated;
		protected virtual void OnActivated(ContentManager.Util.FieldEventArgs<LegacyLicenseInstallResult> e)
		{
			Activated?.Invoke(this, e);
		}

		/// <summary>
		/// Activates a license specified by its alpha-numeric key.
		/// </summary>
		/// <param name="licenseKey">The alpha-numeric key.</param>
		public void Activate(string licenseKey)
		{
			LegacyLicenseInstallResult result;
			// A thrown installation error is logged and leaves result null; settings are still
			// refreshed and Activated is still raised, so handlers must accept a null field.
			try
			{
				result = _legacyLicense.InstallLicense(licenseKey);
				LogLicenseState(result.LicenseState, licenseKey);
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Unexpected error activating legacy license.", ex);
				result = null;
			}

			UpdateDeviceSettings();

			OnActivated(ContentManager.Util.FieldEventArgs.Create(result));
		}

		private void LogLicenseState(LegacyLicenseState licenseState, string licenseKey)
		{
			switch (licenseState)
			{
				case LegacyLicenseState.NoLicense:
					Logging.Logger.Warn("Problem upgrading license using license key " + licenseKey + ". Ignoring.");
					break;

				case LegacyLicenseState.DemoLicense:
					// No new license installed, license remains a demo license.
					Logging.Logger.Info("No new license installed, license remains a demo license.");
					break;

				case LegacyLicenseState.ValidLicense:
					// New license installed or old, valid license kept.
					Logging.Logger.Info("New license installed or old, valid license kept.");
					LogInstallationSerial();
					break;
			}
		}

		#endregion Events

		#region IDisposable

		public bool IsDisposed { get; private set; }

		~LegacyLicenseManager()
		{
			// If we missed Dispose(), clean up now anyway.
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			// After an explicit Dispose the finalizer no longer runs.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Called with false from the finalizer, this does nothing; only an explicit Dispose marks
		/// the object disposed and releases _legacyLicense.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Win32 handles or Disposable objects.
				IsDisposed = true;
				_legacyLicense.Dispose();
			}
		}

		#endregion IDisposable
	}
}
