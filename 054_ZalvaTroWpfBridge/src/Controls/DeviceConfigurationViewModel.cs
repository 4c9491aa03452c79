/*
 * Backs a WPF device settings page. Read copies a DeviceSettings and a DeviceStatus into bindable
 * properties, the user edits them, and Write copies the editable ones back into a DeviceSettings.
 * Editable setters raise PropertyChanged and call MarkDirty, and the IsDirty and MarkClean
 * overrides also cover three child connection-property view models, whose IsDirty and IsValid
 * changes are relayed through ViewModel_PropertyChanged. UpdateIsValid recomputes IsValid,
 * ErrorMessage and the REST service hint from the credential state and the children's validity.
 * Actions such as checking for updates or sending logs are only broadcast as MvvmLight messages
 * for other code to handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZALVATRO.DeviceManagement;
using ZalvaTro.PlayerManagerLink;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Media;

namespace ZalvaTro.WpfBridge.Controls {
	/// <summary>
	/// Write dereferences MonitorVideoInput and SelectedResizeWorkaroundRule, which are assigned
	/// only by Read or by their setters, so Read must run before Write. Validity, dirtiness and
	/// error text are kept on the ConfigurationViewModel base through IsValid, ErrorMessage and
	/// MarkDirty.
	/// </summary>
	public class DeviceConfigurationViewModel : ConfigurationViewModel {
		#region Messages
		/// <summary>
		/// Empty marker sent through Messenger.Default by CheckForSoftwareUpdate; recipients are
		/// matched by type alone, so it carries no data. The other empty message classes below work
		/// the same way for their send methods.
		/// </summary>
		public class CheckForSoftwareUpdateMessage {
		}

		/// <summary>
		/// Captures UpdaterCommandLineArguments when SaveUpdaterCommandLineArguments runs, so later
		/// edits to the property do not change a message already built.
		/// </summary>
		public class SaveUpdaterCommandLineArgumentsMessage {
			public SaveUpdaterCommandLineArgumentsMessage(string commandLineArguments) {
				CommandLineArguments = commandLineArguments;
			}

			public string CommandLineArguments { get; }
		}

		public class SendLogsMessage {
		}

		public class SendLogsToCloudMessage {
		}

		public class SendStatusMessage {
		}

		public class RefreshUnsupportedContentMessage {
		}

		/// <summary>
		/// Pairs a caption shown in the UI with the string stored in
		/// DeviceSettings.ResizeWorkaroundRule; ToString returns the caption so a combo box shows
		/// it without a template.
		/// </summary>
		public class ResizeWorkaroundRule {
			public ResizeWorkaroundRule(string caption, string deviceSettingsValue) {
				Caption = caption;
				DeviceSettingsValue = deviceSettingsValue;
			}

			public string Caption { get; }
			public string DeviceSettingsValue { get; }
			public override string ToString() => Caption;

			/// <summary>
			/// Two rules are equal when their stored values match, whatever their captions; a rule
			/// built with any caption and the value disableAlways equals the built-in Always
			/// disable entry.
			/// </summary>
			public override bool Equals(object obj) {
				return obj is ResizeWorkaroundRule rwr && HasDeviceSettingsValue( rwr.DeviceSettingsValue );
			}

			public bool HasDeviceSettingsValue(string deviceSettingsValue) {
				return deviceSettingsValue == DeviceSettingsValue;
			}

			public override int GetHashCode() {
				// Hashes only DeviceSettingsValue, the same field Equals compares, so equal rules
				// get equal hashes.
				return HashHelper.GetDeterministicHashCode( DeviceSettingsValue );
			}
		}
		#endregion

		/// <summary>
		/// Credential flow for the REST service: NoAction until SubmitRestServiceCredentials runs,
		/// then IsChanging when the current credentials were accepted or none existed, or
		/// ValidationFailed when they were rejected. UpdateIsValid picks the label, hint text and
		/// colour from this state.
		/// </summary>
		private enum RestServiceCredentialsState {
			NoAction = 0,
			IsChanging = 1,
			ValidationFailed = 2,
		}

		private ZALVATRO.DeviceManagement.LicenseManagerLicenseState _licenseState;

		/// <summary>
		/// A changed state raises the change for IsLicensedWithCloud, the derived property bindings
		/// watch, and requeries command CanExecute so any command reading the license is
		/// re-evaluated.
		/// </summary>
		public ZALVATRO.DeviceManagement.LicenseManagerLicenseState LicenseState {
			get => _licenseState;
			set {
				if ( _licenseState != value ) {
					_licenseState = value;
					RaisePropertyChanged( IsLicensedWithCloudPropertyName );
					CommandManager.InvalidateRequerySuggested();
				}
			}
		}

		public const string IsLicensedWithCloudPropertyName = "IsLicensedWithCloud";
		public bool IsLicensedWithCloud => LicenseState == ZALVATRO.DeviceManagement.LicenseManagerLicenseState.Licensed;

		/// <summary>
		/// Loads the installer argument file into UpdaterCommandLineArguments; since the setter
		/// calls MarkDirty on a changed value, loading different text marks the page dirty.
		/// </summary>
		public void SetUpdaterCommandLineArguments() {
			UpdaterCommandLineArguments = ReadUpdaterCommandLineArgumentsFromFile();
		}

		/// <summary>
		/// Returns an empty string when the file at Paths.InstallerCommandLinePath is missing or
		/// cannot be read; a read failure is reported through SendErrorMessage instead of being
		/// thrown, so the caller gets a string either way.
		/// </summary>
		private string ReadUpdaterCommandLineArgumentsFromFile() {
			string updaterCommandLineArguments = "";
			try {
				if ( System.IO.File.Exists( Paths.InstallerCommandLinePath ) ) {
					updaterCommandLineArguments = System.IO.File.ReadAllText( Paths.InstallerCommandLinePath );
				}
			}
			catch ( Exception xx ) {
				SendErrorMessage( "Failed to read command-line arguments for the update installer from " + Paths.InstallerCommandLinePath + "with exception: " + xx.Message, "Error" );
			}
			return updaterCommandLineArguments;
		}

		#region Read/write
		/// <summary>
		/// Holds IsShareManaged as loaded by Read; DidRemoveShareManagement is true only when
		/// sharing was managed at Read and the user has since turned it off.
		/// </summary>
		private bool _wasShareManaged;
		public bool DidRemoveShareManagement => _wasShareManaged && ! IsShareManaged;

		/// <summary>
		/// Channels registered through AddChannel, each of which receives the upload restrictions
		/// whenever UseZalvatroServices changes. RemoveChannel drops the first equal entry and
		/// ignores one that is not in the list.
		/// </summary>
		private readonly List<ChannelConfigurationViewModel> _channelViewModels = new List<ChannelConfigurationViewModel>();

		/// <summary>
		/// A channel added later gets the current UseZalvatroServices upload restrictions straight
		/// away, so it matches the channels added earlier.
		/// </summary>
		public void AddChannel( ChannelConfigurationViewModel vm ) {
			_channelViewModels.Add( vm );
			UpdateChannelUploadConfiguration( UseZalvatroServices, vm );
		}

		public void RemoveChannel( ChannelConfigurationViewModel vm ) {
			_channelViewModels.Remove( vm );
		}

		/// <summary>
		/// The three child sections for connection properties; Read and Write swap their
		/// ConnectionProperties, and UpdateIsValid consults each one's IsValid only while its
		/// feature flag is on.
		/// </summary>
		private readonly RemoteConnectionPropertiesViewModel _softwareUpdateLocationPropertiesViewModel;
		private readonly RemoteConnectionPropertiesViewModel _zalvatroServicesConnectionPropertiesViewModel;
		private readonly RemoteConnectionPropertiesViewModel _proxyConnectionPropertiesViewModel;

		/// <summary>
		/// Builds a new array on each access in the fixed order software update, services, proxy;
		/// the constructor and Cleanup both enumerate it, so the same three children are subscribed
		/// and later unsubscribed.
		/// </summary>
		IEnumerable<RemoteConnectionPropertiesViewModel> AllConnectionPropertiesViewModels => new[] {
																										_softwareUpdateLocationPropertiesViewModel,
																										_zalvatroServicesConnectionPropertiesViewModel,
																										_proxyConnectionPropertiesViewModel
																									} ;

		/// <summary>
		/// The same three children typed as ConfigurationViewModel, so IsDirty, MarkClean and
		/// Cleanup can be called through the base type.
		/// </summary>
		IEnumerable<ZalvaTro.PlayerManagerLink.ConfigurationViewModel> AllViewModels => AllConnectionPropertiesViewModels;

		/// <summary>
		/// Subscribes to each child's PropertyChanged so its IsDirty and IsValid changes reach this
		/// view model, and to the log time window collection so adding, removing or resetting
		/// windows marks the page dirty. CollectionChanged does not fire for edits to a window's
		/// own properties.
		/// </summary>
		public DeviceConfigurationViewModel( RemoteConnectionPropertiesViewModel softwareUpdateRemoteConnectionPropertiesViewModel,
		                                     RemoteConnectionPropertiesViewModel zalvatroServicesRemoteConnectionPropertiesViewModel,
		                                     RemoteConnectionPropertiesViewModel proxyRemoteConnectionPropertiesViewModel ) {
			_softwareUpdateLocationPropertiesViewModel = softwareUpdateRemoteConnectionPropertiesViewModel;
			_zalvatroServicesConnectionPropertiesViewModel = zalvatroServicesRemoteConnectionPropertiesViewModel;
			_proxyConnectionPropertiesViewModel = proxyRemoteConnectionPropertiesViewModel;
			foreach ( var vm in AllViewModels ) {
				vm.PropertyChanged += ViewModel_PropertyChanged;
			}
			_sendLogsTimeWindows.CollectionChanged += SendLogsTimeWindows_CollectionChanged;
		}

		/// <summary>
		/// Unhooks the child handlers attached in the constructor before cleaning up each child,
		/// and cleans up the base last.
		/// </summary>
		public override void Cleanup() {
			foreach ( ZalvaTro.PlayerManagerLink.ConfigurationViewModel vm in AllViewModels ) {
				vm.PropertyChanged -= ViewModel_PropertyChanged;
				vm.Cleanup();
			}
			base.Cleanup();
		}

		/// <summary>
		/// IsOnPlayerMachine and IsPlayerRunning describe the environment rather than settings:
		/// they never call MarkDirty, Write does not store them, and a change only requeries
		/// command CanExecute.
		/// </summary>
		private bool _isOnPlayerMachine;
		public bool IsOnPlayerMachine {
			get => _isOnPlayerMachine;
			set {
				if ( _isOnPlayerMachine != value ) {
					_isOnPlayerMachine = value;
					RaisePropertyChanged( "IsOnPlayerMachine" );
					CommandManager.InvalidateRequerySuggested();
				}
			}
		}

		private bool _isPlayerRunning;
		public bool IsPlayerRunning {
			get => _isPlayerRunning;
			set {
				if ( _isPlayerRunning != value ) {
					_isPlayerRunning = value;
					RaisePropertyChanged( "IsPlayerRunning" );
					CommandManager.InvalidateRequerySuggested();
				}
			}
		}

		/// <summary>
		/// Messenger.Default.Send hands the message to recipients registered for its type; with
		/// none registered nothing happens. The send methods below do no work of their own.
		/// </summary>
		public void CheckForSoftwareUpdate() {
			Messenger.Default.Send( new CheckForSoftwareUpdateMessage() );
		}

		/// <summary>
		/// Sends the text currently in the property rather than re-reading the file, so edits made
		/// in the UI are what gets saved.
		/// </summary>
		public void SaveUpdaterCommandLineArguments() {
			var message = new SaveUpdaterCommandLineArgumentsMessage( UpdaterCommandLineArguments );
			Messenger.Default.Send( message );
		}

		public void SendLogs() {
			Messenger.Default.Send( new SendLogsMessage() );
		}

		public void SendLogsToCloud() {
			Messenger.Default.Send( new SendLogsToCloudMessage() );
		}

		public void SendStatus() {
			Messenger.Default.Send( new SendStatusMessage() );
		}

		public void RefreshUnsupportedContent() {
			Messenger.Default.Send( new RefreshUnsupportedContentMessage() );
		}

		/// <summary>
		/// Overwrites the editable properties from settings and the display-only ones from status.
		/// Setters call MarkDirty when a value changes, so after Read it is up to the caller
		/// whether to call MarkClean and treat the loaded state as clean.
		/// </summary>
		public void Read( DeviceSettings settings, DeviceStatus status ) {
			MonitorVolume          = settings.VolumeLevel;

			// Maps the stored input name to an input value and then to the matching entry of
			// AllVideoInputs; when none matches, FirstOrDefault yields null and the
			// MonitorVideoInput setter falls back to the first entry.
			var videoInput = MonitorVideoInputInfo.InputFromName( settings.MonitorVideoInput );
			MonitorVideoInput = _allVideoInputs.FirstOrDefault( x => x.Input == videoInput );

			// Serial number and display connection come from status and their setters do not call
			// MarkDirty, so they never affect IsDirty.
			MonitorSerialNumber = status.MonitorSerialNumber;
			IsDisplayConnected  = status.IsDisplayConnected;

			IsDisplayPowerManaged      = settings.IsDisplayPowerManaged;
			DisplayPowerOffTime        = settings.DisplayPowerOffTime;
			DisplayPowerOnTime         = settings.DisplayPowerOnTime;
			IsDisplayAdjustedOnPowerOn = settings.IsDisplayAdjustedOnPowerOn;

			WantReboot = settings.WantReboot;
			RebootTime = settings.RebootTime;

			WantPlayerRestart            = settings.WantPlayerRestart;
			PlayerRestartRecurrenceType  = settings.PlayerRestartRecurrenceType;
			PlayerRestartInterval        = settings.PlayerRestartInterval;
			PlayerRestartTime            = settings.PlayerRestartTime;

			WantCheckForSoftwareUpdate   = settings.WantCheckForSoftwareUpdate;
			CheckForSoftwareUpdateTime   = settings.CheckForSoftwareUpdateTime;

			_softwareUpdateLocationPropertiesViewModel.ConnectionProperties = settings.SoftwareUpdateConnectionProperties;
			// The last-check timestamp is converted to local time before
			// SetSoftwareUpdateLastCheckedMessage formats it.
			SetSoftwareUpdateLastCheckedMessage( status.WhenSoftwareUpdateLastChecked.ToLocalTime() );

			IsScreenshotLogged    = settings.IsScreenshotLogged;
			IsScreenshotConcealed = settings.IsScreenshotConcealed;
			ScreenshotInterval    = settings.ScreenshotInterval;
			
			ScreenshotWidth       = settings.ScreenshotWidth;
			ScreenshotHeight      = settings.ScreenshotHeight;

			// UseZalvatroServices is set before the services child receives its
			// ConnectionProperties, so the setter's UpdateIsValid may see the old properties; the
			// UpdateIsValid at the end of Read settles the result. The setter also pushes upload
			// restrictions to every registered channel.
			UseZalvatroServices = settings.UseZalvatroServices;
			_zalvatroServicesConnectionPropertiesViewModel.ConnectionProperties = settings.ZalvatroServicesConnectionProperties;

			LogLevel          = settings.LogLevel;
			WantSendLogs      = settings.WantSendLogs;
			// Rebuilds the window list, which raises CollectionChanged and therefore MarkDirty
			// even when the loaded windows equal the current ones.
			SetSendLogsTimeWindows( settings.SendLogsTimeWindows );
			SetSendLogsStatus( status.WhenLogsLastSent.ToLocalTime() );

			WantSendStatus    = settings.WantSendStatus;
			SendStatusInterval      = settings.SendStatusInterval;

			WantSendScreenshot = settings.WantSendScreenshot;
			
			// _wasShareManaged is captured from settings here so DidRemoveShareManagement compares
			// against the loaded value.
			_wasShareManaged = settings.IsShareManaged;
			IsShareManaged     = settings.IsShareManaged;
			UsePlayerMonitor   = settings.UsePlayerMonitor;
			SyncTypeExpr       = settings.SyncTypeExpr;
			MulticastIPAddressExpr= settings.MulticastIPAddressExpr;
			MulticastPortExpr  = settings.MulticastPortExpr;
			MulticastTtl       = settings.MulticastTtl;
			IsKeyboardWedgePresent = settings.IsKeyboardWedgePresent;
			IsResizeWorkaroundEnabled = settings.IsResizeWorkaroundEnabled;
			// Picks the built-in rule whose stored value matches settings; an unknown or null
			// value falls back to the first rule. The lookup returns one of the
			// AvailableResizeWorkaroundRules instances, which the reference comparison in the
			// setter relies on.
			SelectedResizeWorkaroundRule = AvailableResizeWorkaroundRules.FirstOrDefault( rwr => rwr.HasDeviceSettingsValue( settings.ResizeWorkaroundRule ) )
														?? AvailableResizeWorkaroundRules.First();
			
			IsClippingWorkaroundEnabled = settings.IsClippingWorkaroundEnabled;
			IsUnsupportedContentRefreshed = settings.IsUnsupportedContentRefreshed;
			
			UseProxy = settings.UseProxy;
			_proxyConnectionPropertiesViewModel.ConnectionProperties = settings.ProxyConnectionProperties;

			// A null bypass list clears the text box; otherwise blank entries are dropped and the
			// rest are trimmed and joined with a semicolon and a space, so the entries " a.local
			// ", "" and "b" become "a.local; b".
			if ( settings.ProxyBypassList == null ) {
				ProxyExceptions = null;
			}
			else {
				var trimmedExceptions = settings.ProxyBypassList
												.Where( s => !string.IsNullOrWhiteSpace( s ) )
												.Select( s => s.Trim() );

				ProxyExceptions = string.Join( "; ", trimmedExceptions );
			}

			UseRestService = settings.UseRestService;
			// Fills _existingRestServiceUsername and _existingRestServicePasswordHash through out.
			// HasExistingCredentials and the credential checks rely on these two fields.
			settings.CopyRestServiceCredentials( out _existingRestServiceUsername, out _existingRestServicePasswordHash );
			// Prefills the username box with the stored name; the password is never read back,
			// only its hash is kept in _existingRestServicePasswordHash.
			RestServiceUsername = _existingRestServiceUsername;
			RestServicePort = settings.RestServicePort;
			RestServiceCertificateSerialNumber = settings.RestServiceCertificateSerialNumber;

			DragThresholdX = settings.GestureHorizontalThreshold;
			DragThresholdY = settings.GestureVerticalThreshold;
			GestureSwipeSpeedThreshold = settings.GestureSwipeSpeedThreshold;

			UseWindowsTouch = settings.UseWindowsTouch;
			WindowsTouchDragThresholdX = settings.WindowsTouchDragThresholdX;
			WindowsTouchDragThresholdY = settings.WindowsTouchDragThresholdY;
			WindowsTouchSwipeSpeedThreshold = settings.WindowsTouchSwipeSpeedThreshold;

			WatchMemoryUsage = settings.WatchMemoryUsage;
			// Settings hold bytes and the UI shows megabytes: 104857600 / 1048576 = 100 MB. The
			// setter then raises anything below 20 MB to 20.
			MemoryUsageThresholdMegabytes = settings.MemoryUsageThresholdBytes / (1024.0 * 1024.0);
			WatchNetworkAvailability = settings.WatchNetworkAvailability;
			NetworkUnavailabilityThreshold = settings.NetworkUnavailabilityThreshold;
			NetworkUnavailabilityAction = settings.NetworkUnavailabilityAction;

			WantSendLogsToZalvatroCloud = settings.WantSendLogsToZalvatroCloud;
			SendLogsToZalvatroCloudInterval = settings.SendLogsToZalvatroCloudInterval;

			// Runs after every field is loaded so validity reflects the final combination of
			// flags, credentials and child connection properties.
			UpdateIsValid();
		}


		/// <summary>
		/// Editable list of log upload windows; SetSendLogsTimeWindows leaves at least one entry
		/// after each Read.
		/// </summary>
		private readonly ObservableCollection<TimeWindowViewModel> _sendLogsTimeWindows = new ObservableCollection<TimeWindowViewModel>();
		public ObservableCollection<TimeWindowViewModel> SendLogsTimeWindows => _sendLogsTimeWindows;

		/// <summary>
		/// Copies each TimeWindow into a new TimeWindowViewModel so UI edits do not touch the
		/// settings object until Write; a null or empty input ends with one default window.
		/// </summary>
		private void SetSendLogsTimeWindows( IEnumerable<TimeWindow> value ) {
			_sendLogsTimeWindows.Clear();
			if ( value != null ) {
				foreach ( var window in value ) {
					_sendLogsTimeWindows.Add( new TimeWindowViewModel { FromTime = window.FromTime, ToTime = window.ToTime } );
				}
			}
			EnsureAtLeastOneSendLogsTimeWindow();
		}

		/// <summary>
		/// Adds a default TimeWindowViewModel when the list is empty, so the UI has a row to edit
		/// after Read.
		/// </summary>
		private void EnsureAtLeastOneSendLogsTimeWindow() {
			if ( ! _sendLogsTimeWindows.Any() ) {
				_sendLogsTimeWindows.Add( new TimeWindowViewModel() );
			}
		}

		private void SendLogsTimeWindows_CollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e ) {
			MarkDirty();
		}

		/// <summary>
		/// Copies the editable properties into settings. Status-only values,
		/// UpdaterCommandLineArguments, IsOnPlayerMachine and IsPlayerRunning are not written here,
		/// and REST credentials are written only under the WillWriteCredentials condition.
		/// </summary>
		public void Write( DeviceSettings settings ) {
			settings.VolumeLevel = MonitorVolume;
			settings.MonitorVideoInput = MonitorVideoInput.Name;

			settings.IsDisplayPowerManaged       = IsDisplayPowerManaged;
			settings.DisplayPowerOffTime         = DisplayPowerOffTime;
			settings.DisplayPowerOnTime          = DisplayPowerOnTime;
			settings.IsDisplayAdjustedOnPowerOn  = IsDisplayAdjustedOnPowerOn;
			settings.WantReboot                  = WantReboot;
			settings.RebootTime                  = RebootTime;
			settings.WantPlayerRestart           = WantPlayerRestart;
			settings.PlayerRestartRecurrenceType = PlayerRestartRecurrenceType;
			settings.PlayerRestartInterval       = PlayerRestartInterval;
			settings.PlayerRestartTime           = PlayerRestartTime;
			settings.WantCheckForSoftwareUpdate  = WantCheckForSoftwareUpdate;
			settings.CheckForSoftwareUpdateTime  = CheckForSoftwareUpdateTime;
			settings.SoftwareUpdateConnectionProperties  = _softwareUpdateLocationPropertiesViewModel.ConnectionProperties;

			settings.IsScreenshotLogged    = IsScreenshotLogged;
			settings.IsScreenshotConcealed = IsScreenshotConcealed;
			settings.ScreenshotInterval    = ScreenshotInterval;
			settings.ScreenshotWidth       = ScreenshotWidth;
			settings.ScreenshotHeight      = ScreenshotHeight;

			settings.UseZalvatroServices = UseZalvatroServices;
			settings.ZalvatroServicesConnectionProperties = _zalvatroServicesConnectionPropertiesViewModel.ConnectionProperties;

			settings.LogLevel     = LogLevel;
			settings.WantSendLogs = WantSendLogs;
			// Converts each window view model back into a new TimeWindow; an empty list is stored
			// as null, not as an empty array.
			settings.SendLogsTimeWindows = SendLogsTimeWindows.Any() ? SendLogsTimeWindows.Select( w => new TimeWindow { FromTime = w.FromTime, ToTime = w.ToTime } ).ToArray() : null;

			settings.WantSendStatus     = WantSendStatus;
			settings.SendStatusInterval       = SendStatusInterval;

			settings.WantSendScreenshot = WantSendScreenshot;
			settings.IsShareManaged     = IsShareManaged;
			settings.UsePlayerMonitor   = UsePlayerMonitor;
			settings.SyncTypeExpr       = SyncTypeExpr;
			settings.MulticastIPAddressExpr = MulticastIPAddressExpr;
			settings.MulticastPortExpr  = MulticastPortExpr;
			settings.MulticastTtl       = MulticastTtl;
			settings.IsKeyboardWedgePresent = IsKeyboardWedgePresent;
			settings.IsResizeWorkaroundEnabled = IsResizeWorkaroundEnabled;
			settings.ResizeWorkaroundRule = SelectedResizeWorkaroundRule.DeviceSettingsValue;

			settings.IsClippingWorkaroundEnabled = IsClippingWorkaroundEnabled;
			settings.IsUnsupportedContentRefreshed = IsUnsupportedContentRefreshed;

			settings.UseProxy = UseProxy;
			settings.ProxyConnectionProperties = _proxyConnectionPropertiesViewModel.ConnectionProperties;

			// Reverses the join in Read: the text is split on semicolons, blank pieces are dropped
			// and the rest trimmed, so " a.local ;; b " gives a.local and b. Text holding only
			// separators, such as ";;", leaves no entries and also stores null.
			if ( string.IsNullOrWhiteSpace( ProxyExceptions ) ) {
				settings.ProxyBypassList = null;
			}
			else {
				var trimmedBypass = ProxyExceptions
									.Split( new[] { ProxyExceptionsSeparator }, StringSplitOptions.RemoveEmptyEntries )
									.Where( s => !string.IsNullOrWhiteSpace( s ) )
									.Select( s => s.Trim() );

				settings.ProxyBypassList = trimmedBypass.Any() ? trimmedBypass.ToArray() : null;
			}

			settings.UseRestService = UseRestService;
			// Credentials are written only when the REST service is on and either none were stored
			// or the user passed the current-credential check; otherwise the stored credentials in
			// settings are left as they are.
			if ( WillWriteCredentials ) {
				settings.SetRestServiceCredentials( RestServiceUsername, RestServicePassword );
			}
			settings.RestServicePort = RestServicePort;
			settings.RestServiceCertificateSerialNumber = RestServiceCertificateSerialNumber;

			settings.GestureHorizontalThreshold = DragThresholdX;
			settings.GestureVerticalThreshold = DragThresholdY;
			settings.GestureSwipeSpeedThreshold = GestureSwipeSpeedThreshold;

			settings.UseWindowsTouch = UseWindowsTouch;
			settings.WindowsTouchDragThresholdX = WindowsTouchDragThresholdX;
			settings.WindowsTouchDragThresholdY = WindowsTouchDragThresholdY;
			settings.WindowsTouchSwipeSpeedThreshold = WindowsTouchSwipeSpeedThreshold;

			settings.WatchMemoryUsage = WatchMemoryUsage;
			// Reverses the Read conversion, so 100 MB becomes 104857600 bytes; the cast to ulong
			// drops any fraction of a byte.
			settings.MemoryUsageThresholdBytes = (ulong)( MemoryUsageThresholdMegabytes * 1024 * 1024 );

			settings.WatchNetworkAvailability = WatchNetworkAvailability;
			settings.NetworkUnavailabilityThreshold = NetworkUnavailabilityThreshold;
			settings.NetworkUnavailabilityAction = NetworkUnavailabilityAction;

			settings.WantSendLogsToZalvatroCloud = WantSendLogsToZalvatroCloud;
			settings.SendLogsToZalvatroCloudInterval = SendLogsToZalvatroCloudInterval;
		}
		#endregion

		#region IDirtyable

		/// <summary>
		/// Dirty when this view model or any of the three connection children is dirty; registered
		/// channels are not part of this check.
		/// </summary>
		public override bool IsDirty =>
			base.IsDirty
			||
			AllViewModels.Any( vm => vm.IsDirty );

		/// <summary>
		/// Clears the base state first and then each child, so IsDirty reads false only after all
		/// of them have been cleared.
		/// </summary>
		public override void MarkClean() {
			base.MarkClean();
			foreach ( var vm in AllViewModels ) {
				vm.MarkClean();
			}
		}

		#endregion

		/// <summary>
		/// Relays a child's IsDirty change under this view model's own name so bindings on the
		/// combined IsDirty refresh, and reruns UpdateIsValid when a child's IsValid changes; other
		/// child properties are ignored.
		/// </summary>
		private void ViewModel_PropertyChanged( object sender, PropertyChangedEventArgs e ) {
			switch ( e.PropertyName ) {
				case "IsDirty":
					RaisePropertyChanged( "IsDirty" );
					break;
				case "IsValid":
					UpdateIsValid();
					break;
			}
		}

		/// <summary>
		/// Volume is clamped to 0..100 before comparison, so 130 is stored as 100 and -5 as 0; a
		/// clamped value equal to the current one raises nothing and does not mark dirty.
		/// </summary>
		public int MinMonitorVolume => 0;
		public int MaxMonitorVolume => 100;

		private int _monitorVolume;
		public int MonitorVolume {
			get => _monitorVolume;
			set {
				value = Math.Max( MinMonitorVolume, Math.Min( value, MaxMonitorVolume ) );
				if ( _monitorVolume != value ) {
					_monitorVolume = value;
					RaisePropertyChanged( "MonitorVolume" );
					MarkDirty();
				}
			}
		}

		private MonitorVideoInputInfo _monitorVideoInput;
		/// <summary>
		/// A null value, including a failed lookup in Read, is replaced by the first entry of
		/// AllVideoInputs, so that collection must hold at least one input or First throws. Change
		/// detection uses MonitorVideoInputInfo.Equals, not reference comparison.
		/// </summary>
		public MonitorVideoInputInfo MonitorVideoInput {
			get => _monitorVideoInput;
			set {
				if ( value == null ) {
					value = _allVideoInputs.First();
				}

				if ( ! value.Equals( _monitorVideoInput ) ) {
					_monitorVideoInput = value;
					RaisePropertyChanged( "MonitorVideoInput" );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// The list MonitorVideoInput is chosen from; Read looks up the stored input here and the
		/// setter takes its fallback from here.
		/// </summary>
		private readonly ObservableCollection<MonitorVideoInputInfo> _allVideoInputs = new ObservableCollection<MonitorVideoInputInfo>();
		public ObservableCollection<MonitorVideoInputInfo> AllVideoInputs => _allVideoInputs;

		private string _monitorSerialNumber;
		public string MonitorSerialNumber {
			get => _monitorSerialNumber;
			set {
				if ( _monitorSerialNumber != value ) {
					_monitorSerialNumber = value;
					RaisePropertyChanged( "MonitorSerialNumber" );
				}
			}
		}

		/// <summary>
		/// Display-only state from DeviceStatus; together with IsDisplayPowerManaged it feeds
		/// IsDisplayConnectedAndPowerManaged, so both setters raise that derived name as well as
		/// their own.
		/// </summary>
		private bool _isDisplayConnected;
		public bool IsDisplayConnected {
			get => _isDisplayConnected;
			set {
				if ( _isDisplayConnected != value ) {
					_isDisplayConnected = value;
					RaisePropertyChanged( "IsDisplayConnected" );
					RaisePropertyChanged( IsDisplayConnectedAndPowerManagedPropertyName );
				}
			}
		}

		private bool _isDisplayPowerManaged;
		public bool IsDisplayPowerManaged {
			get => _isDisplayPowerManaged;
			set {
				if ( _isDisplayPowerManaged != value ) {
					_isDisplayPowerManaged = value;
					RaisePropertyChanged( "IsDisplayPowerManaged" );
					RaisePropertyChanged( IsDisplayConnectedAndPowerManagedPropertyName );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// Derived with no backing field; the IsDisplayConnected and IsDisplayPowerManaged setters
		/// raise its change notification by this constant name.
		/// </summary>
		public const string IsDisplayConnectedAndPowerManagedPropertyName = "IsDisplayConnectedAndPowerManaged";
		public bool IsDisplayConnectedAndPowerManaged => IsDisplayConnected && IsDisplayPowerManaged;

		private DateTime _displayPowerOffTime;
		public DateTime DisplayPowerOffTime {
			get => _displayPowerOffTime;
			set {
				if ( _displayPowerOffTime != value ) {
					_displayPowerOffTime = value;
					RaisePropertyChanged( "DisplayPowerOffTime" );
					MarkDirty();
				}
			}
		}

		private DateTime _displayPowerOnTime;
		public DateTime DisplayPowerOnTime {
			get => _displayPowerOnTime;
			set {
				if ( _displayPowerOnTime != value ) {
					_displayPowerOnTime = value;
					RaisePropertyChanged( "DisplayPowerOnTime" );
					MarkDirty();
				}
			}
		}

		private bool _isDisplayAdjustedOnPowerOn;
		public bool IsDisplayAdjustedOnPowerOn {
			get => _isDisplayAdjustedOnPowerOn;
			set {
				if ( _isDisplayAdjustedOnPowerOn != value ) {
					_isDisplayAdjustedOnPowerOn = value;
					RaisePropertyChanged( "IsDisplayAdjustedOnPowerOn" );
					MarkDirty();
				}
			}
		}
		private bool _wantReboot;
		public bool WantReboot {
			get => _wantReboot;
			set {
				if ( _wantReboot != value ) {
					_wantReboot = value;
					RaisePropertyChanged( "WantReboot" );
					MarkDirty();
				}
			}
		}

		private DateTime _rebootTime;
		public DateTime RebootTime {
			get => _rebootTime;
			set {
				if ( _rebootTime != value ) {
					_rebootTime = value;
					RaisePropertyChanged( "RebootTime" );
					MarkDirty();
				}
			}
		}

		private bool _wantPlayerRestart;
		public bool WantPlayerRestart {
			get => _wantPlayerRestart;
			set {
				if ( _wantPlayerRestart != value ) {
					_wantPlayerRestart = value;
					RaisePropertyChanged( "WantPlayerRestart" );
					MarkDirty();
				}
			}
		}

		private RecurringTimeType _playerRestartRecurrenceType;
		public RecurringTimeType PlayerRestartRecurrenceType {
			get => _playerRestartRecurrenceType;
			set {
				if ( _playerRestartRecurrenceType != value ) {
					_playerRestartRecurrenceType = value;
					RaisePropertyChanged( "PlayerRestartRecurrenceType" );
					MarkDirty();
				}
			}
		}

		private TimeSpan _playerRestartInterval;
		public TimeSpan PlayerRestartInterval {
			get => _playerRestartInterval;
			set {
				// Passes the value through Clamp with bounds of 1 minute and 23 hours 59 minutes
				// before comparing, so the stored interval stays within one day.
				value = value.Clamp( TimeSpan.FromMinutes( 1 ), TimeSpan.FromHours( 23 ) + TimeSpan.FromMinutes( 59 ) );
				if ( _playerRestartInterval != value ) {
					_playerRestartInterval = value;
					RaisePropertyChanged( "PlayerRestartInterval" );
					MarkDirty();
				}
			}
		}

		private DateTime _playerRestartTime;
		public DateTime PlayerRestartTime {
			get => _playerRestartTime;
			set {
				if ( _playerRestartTime != value ) {
					_playerRestartTime = value;
					RaisePropertyChanged( "PlayerRestartTime" );
					MarkDirty();
				}
			}
		}

		private bool _wantCheckForSoftwareUpdate;
		public bool WantCheckForSoftwareUpdate {
			get => _wantCheckForSoftwareUpdate;
			set {
				if ( _wantCheckForSoftwareUpdate != value ) {
					_wantCheckForSoftwareUpdate = value;
					// Revalidates before raising the change because the software update connection
					// properties are checked only while this flag is on.
					UpdateIsValid();
					RaisePropertyChanged( "WantCheckForSoftwareUpdate" );
					MarkDirty();
				}
			}
		}

		private DateTime _checkForSoftwareUpdateTime;
		public DateTime CheckForSoftwareUpdateTime {
			get => _checkForSoftwareUpdateTime;
			set {
				if ( _checkForSoftwareUpdateTime != value ) {
					_checkForSoftwareUpdateTime = value;
					RaisePropertyChanged( "CheckForSoftwareUpdateTime" );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// Formats "Last checked: Never" for DateTime.MinValue, otherwise "Last checked on" plus
		/// the current culture's short date and short time; the result is posted as not
		/// interesting.
		/// </summary>
		public void SetSoftwareUpdateLastCheckedMessage( DateTime whenLastChecked ) {
			string lastCheckedMessage = "Last checked";
			if ( whenLastChecked == DateTime.MinValue ) {
				lastCheckedMessage += ": Never";
			}
			else {
				lastCheckedMessage += " on " + whenLastChecked.ToShortDateString() + " at " + whenLastChecked.ToShortTimeString();
			}
			SetSoftwareUpdateCheckStatus( lastCheckedMessage, false );
		}

		/// <summary>
		/// Sets the text and the interesting flag together; other code can post any status here,
		/// for example with isInteresting true.
		/// </summary>
		public void SetSoftwareUpdateCheckStatus( string message, bool isInteresting ) {
			SoftwareUpdateCheckMessage = message;
			IsSoftwareUpdateCheckMessageInteresting = isInteresting;
		}

		private string _softwareUpdateCheckMessage;
		public string SoftwareUpdateCheckMessage {
			get => _softwareUpdateCheckMessage;
			private set {
				// Whitespace-only text is stored as null, so an empty message and no message look
				// the same to bindings.
				if ( string.IsNullOrWhiteSpace( value ) ) {
					value = null;
				}
				if ( _softwareUpdateCheckMessage != value ) {
					_softwareUpdateCheckMessage = value;
					RaisePropertyChanged( "SoftwareUpdateCheckMessage" );
				}
			}
		}

		private bool _isSoftwareUpdateCheckMessageInteresting;
		public bool IsSoftwareUpdateCheckMessageInteresting {
			get => _isSoftwareUpdateCheckMessageInteresting;
			private set {
				if ( _isSoftwareUpdateCheckMessageInteresting != value ) {
					_isSoftwareUpdateCheckMessageInteresting = value;
					RaisePropertyChanged( "IsSoftwareUpdateCheckMessageInteresting" );
				}
			}
		}

		private bool _isScreenshotLogged;
		public bool IsScreenshotLogged {
			get => _isScreenshotLogged;
			set {
				if ( _isScreenshotLogged != value ) {
					_isScreenshotLogged = value;
					RaisePropertyChanged( "IsScreenshotLogged" );
					MarkDirty();
				}
			}
		}
		private bool _isScreenshotConcealed;
		public bool IsScreenshotConcealed {
			get => _isScreenshotConcealed;
			set {
				if ( _isScreenshotConcealed != value ) {
					_isScreenshotConcealed = value;
					RaisePropertyChanged( "IsScreenshotConcealed" );
					MarkDirty();
				}
			}
		}
		private TimeSpan _screenshotInterval;
		public TimeSpan ScreenshotInterval {
			get => _screenshotInterval;
			set {
				if ( _screenshotInterval != value ) {
					_screenshotInterval = value;
					RaisePropertyChanged( "ScreenshotInterval" );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// Neither Read nor Write copies this value; it is loaded by SetUpdaterCommandLineArguments
		/// and saved by SaveUpdaterCommandLineArguments, yet editing it still marks the page dirty.
		/// </summary>
		private string _updaterCommandLineArguments;
		public string UpdaterCommandLineArguments {
			get => _updaterCommandLineArguments;
			set {
				if ( _updaterCommandLineArguments != value ) {
					_updaterCommandLineArguments = value;
					RaisePropertyChanged( "UpdaterCommandLineArguments" );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// Screenshot width and height are stored as given, with no bounds or aspect-ratio check.
		/// </summary>
		private int _screenshotWidth;
		public int ScreenshotWidth {
			get => _screenshotWidth;
			set {
				if ( _screenshotWidth != value ) {
					_screenshotWidth = value;
					RaisePropertyChanged( "ScreenshotWidth" );
					MarkDirty();
				}
			}
		}

		private int _screenshotHeight;
		public int ScreenshotHeight {
			get => _screenshotHeight;
			set {
				if ( _screenshotHeight != value ) {
					_screenshotHeight = value;
					RaisePropertyChanged( "ScreenshotHeight" );
					MarkDirty();
				}
			}
		}

		private bool _useZalvatroServices;
		public bool UseZalvatroServices {
			get => _useZalvatroServices;
			set {
				if ( _useZalvatroServices != value ) {
					_useZalvatroServices = value;
					// Revalidates first, because the services connection properties are checked
					// only while this is on, then pushes the new upload restrictions to every
					// registered channel before marking dirty.
					UpdateIsValid();
					RaisePropertyChanged( "UseZalvatroServices" );

					UpdateUploadConfigurationForAllChannels();

					MarkDirty();
				}
			}
		}

		private void UpdateUploadConfigurationForAllChannels() {
			var useZalvatroServices = UseZalvatroServices;
			foreach ( var cvm in _channelViewModels ) {
				UpdateChannelUploadConfiguration( useZalvatroServices, cvm );
			}
		}

		/// <summary>
		/// When services are on, each channel's log, screenshot and status upload switches are
		/// locked and forced off; when off, they are unlocked but keep their values, so turning
		/// services off does not switch uploads back on.
		/// </summary>
		private static void UpdateChannelUploadConfiguration( bool useZalvatroServices, ChannelConfigurationViewModel cvm ) {
			cvm.CanSetLogUploadEnabled    = ! useZalvatroServices;
			cvm.CanSetScreenshotUploadEnabled = ! useZalvatroServices;
			cvm.CanSetStatusUploadEnabled = ! useZalvatroServices;

			if ( useZalvatroServices ) {
				cvm.IsLogUploadEnabled        = false;
				cvm.IsScreenshotUploadEnabled = false;
				cvm.IsStatusUploadEnabled     = false;
			}
		}

		/// <summary>
		/// A new array on each access; LogLevel takes one of these strings, but its setter does not
		/// check that the value is in the list.
		/// </summary>
		public IEnumerable<string> AvailableLogLevels => new[] {
												   "Debug",
												   "Info",
												   "Warn",
												   "Error",
											   };

		private string _logLevel;
		public string LogLevel {
			get => _logLevel;
			set {
				if ( _logLevel != value ) {
					_logLevel = value;
					RaisePropertyChanged( "LogLevel" );
					MarkDirty();
				}
			}
		}

		private bool _wantSendLogs;
		public bool WantSendLogs {
			get => _wantSendLogs;
			set {
				if ( _wantSendLogs != value ) {
					_wantSendLogs = value;
					RaisePropertyChanged( "WantSendLogs" );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// The log status text and its flag are display-only: private setters, no MarkDirty, and
		/// both are set together through the SetSendLogsStatus overloads.
		/// </summary>
		private string _sendLogsStatus;
		public string SendLogsStatus {
			get => _sendLogsStatus;
			private set {
				if ( _sendLogsStatus != value ) {
					_sendLogsStatus = value;
					RaisePropertyChanged( "SendLogsStatus" );
				}
			}
		}

		private bool _isSendLogsStatusInteresting;
		public bool IsSendLogsStatusInteresting {
			get => _isSendLogsStatusInteresting;
			private set {
				if ( _isSendLogsStatusInteresting != value ) {
					_isSendLogsStatusInteresting = value;
					RaisePropertyChanged( "IsSendLogsStatusInteresting" );
				}
			}
		}

		/// <summary>
		/// Same formatting as SetSoftwareUpdateLastCheckedMessage, applied to the time logs were
		/// last sent, and posted as not interesting.
		/// </summary>
		public void SetSendLogsStatus( DateTime whenLastSent ) {
			string lastSentMessage = "Last sent";
			if ( whenLastSent == DateTime.MinValue ) {
				lastSentMessage += ": Never";
			}
			else {
				lastSentMessage += " on " + whenLastSent.ToShortDateString() + " at " + whenLastSent.ToShortTimeString();
			}
			SetSendLogsStatus( lastSentMessage, false );
		}

		public void SetSendLogsStatus( string message, bool isInteresting ) {
			SendLogsStatus = message;
			IsSendLogsStatusInteresting = isInteresting;
		}

		private string _sendLogsToCloudStatus;
		public string SendLogsToCloudStatus {
			get => _sendLogsToCloudStatus;
			// MvvmLight's Set assigns and raises PropertyChanged only when the value differs;
			// neither cloud status property marks the page dirty.
			private set => Set( nameof(SendLogsToCloudStatus), ref _sendLogsToCloudStatus, value );
		}

		private bool _isSendLogsToCloudStatusInteresting;
		public bool IsSendLogsToCloudStatusInteresting {
			get => _isSendLogsToCloudStatusInteresting;
			private set => Set( nameof(IsSendLogsToCloudStatusInteresting), ref _isSendLogsToCloudStatusInteresting, value );
		}

		public void SetSendLogsToCloudStatus( string message, bool isInteresting ) {
			SendLogsToCloudStatus = message;
			IsSendLogsToCloudStatusInteresting = isInteresting;
		}


		private bool _wantSendStatus;
		public bool WantSendStatus {
			get => _wantSendStatus;
			set {
				if ( _wantSendStatus != value ) {
					_wantSendStatus = value;
					RaisePropertyChanged( "WantSendStatus" );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// SendStatusInterval is raised to at least 15 seconds, so 5 seconds is stored as 15; no
		/// upper bound is applied.
		/// </summary>
		public TimeSpan MinSendStatusInterval => TimeSpan.FromSeconds( 15 );

		private TimeSpan _sendStatusInterval;
		public TimeSpan SendStatusInterval {
			get => _sendStatusInterval;
			set {
				if ( value < MinSendStatusInterval ) {
					value = MinSendStatusInterval;
				}
				if ( _sendStatusInterval != value ) {
					_sendStatusInterval = value;
					RaisePropertyChanged( "SendStatusInterval" );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// Display-only status for status sending, set as a pair like the log status; it does not
		/// mark dirty.
		/// </summary>
		public void SetSendStatusStatus( string message, bool isInteresting ) {
			SendStatusStatus = message;
			IsSendStatusStatusInteresting = isInteresting;
		}

		private string _sendStatusStatus;
		public string SendStatusStatus {
			get => _sendStatusStatus;
			private set {
				if ( _sendStatusStatus != value ) {
					_sendStatusStatus = value;
					RaisePropertyChanged( "SendStatusStatus" );
				}
			}
		}

		private bool _isSendStatusStatusInteresting;
		public bool IsSendStatusStatusInteresting {
			get => _isSendStatusStatusInteresting;
			private set {
				if ( _isSendStatusStatusInteresting != value ) {
					_isSendStatusStatusInteresting = value;
					RaisePropertyChanged( "IsSendStatusStatusInteresting" );
				}
			}
		}

		private bool _wantSendLogsToZalvatroCloud;
		public bool WantSendLogsToZalvatroCloud {
			get => _wantSendLogsToZalvatroCloud;
			set {
				if ( _wantSendLogsToZalvatroCloud != value ) {
					_wantSendLogsToZalvatroCloud = value;
					RaisePropertyChanged( "WantSendLogsToZalvatroCloud" );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// Same floor pattern with 1 minute: an interval of 20 seconds is stored as 1 minute.
		/// </summary>
		public TimeSpan MinSendLogsToZalvatroCloudInterval => TimeSpan.FromMinutes( 1 );

		private TimeSpan _sendLogsToZalvatroCloudInterval;
		public TimeSpan SendLogsToZalvatroCloudInterval {
			get => _sendLogsToZalvatroCloudInterval;
			set {
				if ( value < MinSendLogsToZalvatroCloudInterval ) {
					value = MinSendLogsToZalvatroCloudInterval;
				}
				if ( _sendLogsToZalvatroCloudInterval != value ) {
					_sendLogsToZalvatroCloudInterval = value;
					RaisePropertyChanged( "SendLogsToZalvatroCloudInterval" );
					MarkDirty();
				}
			}
		}

		private bool _wantSendScreenshot;
		public bool WantSendScreenshot {
			get => _wantSendScreenshot;
			set {
				if ( _wantSendScreenshot != value ) {
					_wantSendScreenshot = value;
					RaisePropertyChanged( "WantSendScreenshot" );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// Turning this off after Read loaded it as on makes DidRemoveShareManagement true; Write
		/// stores the flag unchanged.
		/// </summary>
		private bool _isShareManaged;
		public bool IsShareManaged {
			get => _isShareManaged;
			set {
				if ( _isShareManaged != value ) {
					_isShareManaged = value;
					RaisePropertyChanged( "IsShareManaged" );
					MarkDirty();
				}
			}
		}

		private bool _usePlayerMonitor;
		public bool UsePlayerMonitor {
			get => _usePlayerMonitor;
			set {
				if ( _usePlayerMonitor != value ) {
					_usePlayerMonitor = value;
					RaisePropertyChanged( "UsePlayerMonitor" );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// Choices offered for SyncTypeExpr; the setter accepts any text and only turns blank text
		/// into null.
		/// </summary>
		public IEnumerable<string> AvailableSyncTypes => new[] { "None", "Leader", "Follower" };

		public const string SyncTypeExprPropertyName = "SyncTypeExpr";
		private string _syncTypeExpr;
		public string SyncTypeExpr {
			get => _syncTypeExpr;
			set {
				// The three Expr setters turn blank text into null before comparing, so clearing a
				// field that already holds null raises nothing and does not mark dirty.
				if ( string.IsNullOrWhiteSpace( value ) ) {
					value = null;
				}
				if ( _syncTypeExpr != value ) {
					_syncTypeExpr = value;
					RaisePropertyChanged( SyncTypeExprPropertyName );
					MarkDirty();
				}
			}
		}

		public const string MulticastIPAddressExprPropertyName = "MulticastIPAddressExpr";
		private string _multicastIPAddressExpr;
		public string MulticastIPAddressExpr {
			get => _multicastIPAddressExpr;
			set {
				if ( string.IsNullOrWhiteSpace( value ) ) {
					value = null;
				}
				if ( _multicastIPAddressExpr != value ) {
					_multicastIPAddressExpr = value;
					RaisePropertyChanged( MulticastIPAddressExprPropertyName );
					MarkDirty();
				}
			}
		}

		public const string MulticastPortExprPropertyName = "MulticastPortExpr";
		private string _multicastPortExpr;
		public string MulticastPortExpr {
			get => _multicastPortExpr;
			set {
				if ( string.IsNullOrWhiteSpace( value ) ) {
					value = null;
				}
				if ( _multicastPortExpr != value ) {
					_multicastPortExpr = value;
					RaisePropertyChanged( MulticastPortExprPropertyName );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// The multicast TTL is stored without any range check.
		/// </summary>
		public const string MulticastTtlPropertyName = "MulticastTtl";
		private int _multicastTtl;
		public int MulticastTtl {
			get => _multicastTtl;
			set {
				if ( _multicastTtl != value ) {
					_multicastTtl = value;
					RaisePropertyChanged( MulticastTtlPropertyName );
					MarkDirty();
				}
			}
		}

		private bool _isKeyboardWedgePresent;
		public bool IsKeyboardWedgePresent {
			get => _isKeyboardWedgePresent;
			set {
				if ( _isKeyboardWedgePresent != value ) {
					_isKeyboardWedgePresent = value;
					RaisePropertyChanged( "IsKeyboardWedgePresent" );
					MarkDirty();
				}
			}
		}

		private bool _isResizeWorkaroundEnabled;
		public bool IsResizeWorkaroundEnabled {
			get => _isResizeWorkaroundEnabled;
			set {
				if ( _isResizeWorkaroundEnabled != value ) {
					_isResizeWorkaroundEnabled = value;
					RaisePropertyChanged( "IsResizeWorkaroundEnabled" );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// Fixed list created once per view model; Read returns these same instances, the setter
		/// compares by reference against them, and the first entry is the fallback for unknown
		/// stored values.
		/// </summary>
		public IEnumerable<ResizeWorkaroundRule> AvailableResizeWorkaroundRules { get; } = new[] {
			new ResizeWorkaroundRule( "Disable when Kiosk device in portrait orientation", "disableWhenPortrait" ),
			new ResizeWorkaroundRule( "Always disable", "disableAlways" )
		};

		private ResizeWorkaroundRule _selectedResizeWorkaroundRule;
		public ResizeWorkaroundRule SelectedResizeWorkaroundRule {
			get => _selectedResizeWorkaroundRule;
			set {
				// Compares by reference rather than ResizeWorkaroundRule.Equals, so assigning a
				// different instance with the same stored value still raises a change and marks
				// dirty.
				if ( ! ReferenceEquals( _selectedResizeWorkaroundRule, value ) ) {
					_selectedResizeWorkaroundRule = value;
					RaisePropertyChanged( "SelectedResizeWorkaroundRule" );
					MarkDirty();
				}
			}
		}

		private bool _isClippingWorkaroundEnabled;
		public bool IsClippingWorkaroundEnabled {
			get => _isClippingWorkaroundEnabled;
			set {
				if ( _isClippingWorkaroundEnabled != value ) {
					_isClippingWorkaroundEnabled = value;
					RaisePropertyChanged( "IsClippingWorkaroundEnabled" );
					MarkDirty();
				}
			}
		}


		private bool _isUnsupportedContentRefreshed;
		public bool IsUnsupportedContentRefreshed {
			get => _isUnsupportedContentRefreshed;
			set {
				if ( _isUnsupportedContentRefreshed != value ) {
					_isUnsupportedContentRefreshed = value;
					RaisePropertyChanged( "IsUnsupportedContentRefreshed" );
					MarkDirty();
				}
			}
		}

		private bool _useProxy;
		public bool UseProxy {
			get => _useProxy;
			set {
				if ( _useProxy != value ) {
					_useProxy = value;
					// Revalidates because the proxy connection properties are checked only while
					// UseProxy is on.
					UpdateIsValid();
					RaisePropertyChanged( "UseProxy" );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// Write splits ProxyExceptions on this character; Read joins with a semicolon and a space,
		/// and the trim step removes that space again.
		/// </summary>
		private const char ProxyExceptionsSeparator = ';';

		private string _proxyExceptions;
		public string ProxyExceptions {
			get => _proxyExceptions;
			set {
				// Blank text becomes null, and Write then stores a null bypass list.
				if ( string.IsNullOrWhiteSpace( value ) ) {
					value = null;
				}

				if ( _proxyExceptions != value ) {
					_proxyExceptions = value;
					RaisePropertyChanged( "ProxyExceptions" );
					UpdateIsValid();
					MarkDirty();
				}
			}
		}

		private bool _useRestService;
		public bool UseRestService {
			get => _useRestService;
			set {
				if ( _useRestService != value ) {
					_useRestService = value;
					RaisePropertyChanged( "UseRestService" );
					// Also raises IsRestServiceButtonEnabled, which depends on this flag, and
					// revalidates, because credentials are required only while the service is on.
					RaisePropertyChanged( IsRestServiceButtonEnabledPropertyName );
					MarkDirty();
					UpdateIsValid();
				}
			}
		}

		private string _restServiceUsernameLabelText;
		/// <summary>
		/// Label caption chosen by UpdateIsValid; the underscore marks the WPF access key, so in
		/// "u_sername" the letter s becomes the shortcut.
		/// </summary>
		public string RestServiceUsernameLabelText {
			get => _restServiceUsernameLabelText;
			private set {
				if ( _restServiceUsernameLabelText != value ) {
					_restServiceUsernameLabelText = value;
					RaisePropertyChanged( "RestServiceUsernameLabelText" );
				}
			}
		}

		private string _restServiceUsername;
		/// <summary>
		/// Each REST field revalidates on change, because the missing-credential checks in
		/// UpdateIsValid read the current username and password.
		/// </summary>
		public string RestServiceUsername {
			get => _restServiceUsername;
			set {
				if ( _restServiceUsername != value ) {
					_restServiceUsername = value;
					RaisePropertyChanged( "RestServiceUsername" );
					MarkDirty();
					UpdateIsValid();
				}
			}
		}

		private string _restServicePassword;
		public string RestServicePassword {
			get => _restServicePassword;
			set {
				if ( _restServicePassword != value ) {
					_restServicePassword = value;
					RaisePropertyChanged( "RestServicePassword" );
					MarkDirty();
					UpdateIsValid();
				}
			}
		}

		private int _restServicePort;
		public int RestServicePort {
			get => _restServicePort;
			set {
				if ( _restServicePort != value ) {
					_restServicePort = value;
					RaisePropertyChanged( "RestServicePort" );
					MarkDirty();
					UpdateIsValid();
				}
			}
		}

		private string _restServiceCertificateSerialNumber;
		public string RestServiceCertificateSerialNumber {
			get => _restServiceCertificateSerialNumber;
			set {
				if ( _restServiceCertificateSerialNumber != value ) {
					_restServiceCertificateSerialNumber = value;
					RaisePropertyChanged( "RestServiceCertificateSerialNumber" );
					MarkDirty();
					UpdateIsValid();
				}
			}
		}

		private const string IsRestServiceButtonEnabledPropertyName = "IsRestServiceButtonEnabled";
		/// <summary>
		/// The change button is enabled only when the service is on, stored credentials exist, and
		/// the user is not already entering new credentials.
		/// </summary>
		public bool IsRestServiceButtonEnabled => UseRestService && _restServiceCredentialState != RestServiceCredentialsState.IsChanging && HasExistingCredentials;

		private string _restServiceMessage;
		public string RestServiceMessage {
			get => _restServiceMessage;
			private set {
				if ( string.IsNullOrWhiteSpace( value ) ) {
					value = null;
				}

				if ( _restServiceMessage != value ) {
					_restServiceMessage = value;
					RaisePropertyChanged( "RestServiceMessage" );
				}
			}
		}

		private Brush _restServiceMessageForeground;
		public Brush RestServiceMessageForeground {
			get => _restServiceMessageForeground;
			private set {
				// Compared by reference, so assigning the same shared brush again raises nothing.
				if ( ! ReferenceEquals( _restServiceMessageForeground, value ) ) {
					_restServiceMessageForeground = value;
					RaisePropertyChanged( "RestServiceMessageForeground" );
				}
			}
		}

		/// <summary>
		/// The credential state starts at NoAction and is changed only by
		/// SubmitRestServiceCredentials, through SetRestServiceCredentialState.
		/// </summary>
		private RestServiceCredentialsState _restServiceCredentialState;
		private string _existingRestServiceUsername;
		private byte[] _existingRestServicePasswordHash;

		/// <summary>
		/// On a real change, raises IsRestServiceButtonEnabled and revalidates, because both depend
		/// on the state.
		/// </summary>
		private void SetRestServiceCredentialState( RestServiceCredentialsState value ) {
			if ( _restServiceCredentialState != value ) {
				_restServiceCredentialState = value;
				RaisePropertyChanged( IsRestServiceButtonEnabledPropertyName );
				UpdateIsValid();
			}
		}

		/// <summary>
		/// True when the service is on and either nothing is stored yet or the user has been
		/// cleared to change credentials. With a stored user and state NoAction it is false, so
		/// Write keeps the old credentials.
		/// </summary>
		private bool WillWriteCredentials => UseRestService && ( ! HasExistingCredentials || _restServiceCredentialState == RestServiceCredentialsState.IsChanging );

		/// <summary>
		/// Stored credentials count only when the name is not blank and a hash is present; both
		/// come from CopyRestServiceCredentials in Read.
		/// </summary>
		private bool HasExistingCredentials => ! string.IsNullOrWhiteSpace( _existingRestServiceUsername )
												&& _existingRestServicePasswordHash != null;

		/// <summary>
		/// With nothing stored, or when DeviceSettings.ValidateRestServiceCredentials accepts the
		/// typed username and password against the stored name and hash, moves to IsChanging,
		/// clears the password box so the new password can be typed, and marks dirty. Otherwise
		/// moves to ValidationFailed. In both cases the typed username is kept.
		/// </summary>
		public void SubmitRestServiceCredentials() {
			if ( ! HasExistingCredentials
				 || DeviceSettings.ValidateRestServiceCredentials( _existingRestServiceUsername, _existingRestServicePasswordHash, RestServiceUsername, RestServicePassword ) ) {
				SetRestServiceCredentialState( RestServiceCredentialsState.IsChanging );
				RestServicePassword = string.Empty;
				MarkDirty();
			}
			else {
				SetRestServiceCredentialState( RestServiceCredentialsState.ValidationFailed );
			}

			UpdateIsValid();
		}

		/// <summary>
		/// Recomputes IsValid, ErrorMessage, the REST hint text, its colour and the username label.
		/// Credential checks run first; if they pass, the three connection children are checked in
		/// the order software update, services, proxy, each only while its feature is on, and the
		/// first failure supplies the error.
		/// </summary>
		private void UpdateIsValid() {
			// Raised on every call because UseRestService and the stored credentials can change
			// without going through SetRestServiceCredentialState.
			RaisePropertyChanged( IsRestServiceButtonEnabledPropertyName );

			bool isValid = true;
			string message = null;
			string errorMessage = null;
			// The default hint colour is the system control text brush; error hints switch to red
			// and the IsChanging hint to green.
			var messageForeground = SystemColors.ControlTextBrush;

			switch ( _restServiceCredentialState ) {
				case RestServiceCredentialsState.NoAction:
					// With the service on, nothing stored and the password box blank, the label
					// reads "New u_sername:", the hint is red and IsValid is false. With stored
					// credentials the hint only explains how to change them and validity is
					// unaffected.
					if ( UseRestService ) {
						if ( HasExistingCredentials ) {
							RestServiceUsernameLabelText = "Current u_sername:";
							message = "To change credentials, enter current username and password and click Change.";
						}
						else {
							RestServiceUsernameLabelText = "New u_sername:";
							if ( string.IsNullOrWhiteSpace( RestServiceUsername ) ||
								 string.IsNullOrWhiteSpace( RestServicePassword ) ) {
								message = "Credentials have not been configured. Enter username and password before applying.";
								messageForeground = Brushes.Red;
								errorMessage = "Rest service credentials must be configured.";
								isValid = false;
							}
						}
					}
					else {
						RestServiceUsernameLabelText = "U_sername:";
					}
					break;

				// In IsChanging both the new username and the new password must be non-blank; the
				// hint stays green even when they are missing, and only ErrorMessage reports the
				// problem.
				case RestServiceCredentialsState.IsChanging:
					RestServiceUsernameLabelText = "New u_sername:";
					message = "Enter new credentials.";
					messageForeground = Brushes.Green;
					if ( string.IsNullOrWhiteSpace( RestServiceUsername ) || string.IsNullOrWhiteSpace( RestServicePassword ) ) {
						errorMessage = "Rest service credentials must be configured.";
						isValid = false;
					}
					break;

				// ValidationFailed shows a red hint but leaves isValid true, so a rejected check
				// does not block applying the other settings.
				case RestServiceCredentialsState.ValidationFailed:
					RestServiceUsernameLabelText = "Current u_sername:";
					message = "Invalid credentials. To change credentials, enter current username and password and click Change.";
					messageForeground = Brushes.Red;
					break;
			}


			// Connection checks run only when the credential checks passed, so at most one error
			// message is reported.
			if ( isValid ) {
				if ( WantCheckForSoftwareUpdate && ! _softwareUpdateLocationPropertiesViewModel.IsValid ) {
					errorMessage = "Invalid software update connection properties.";
					isValid = false;
				}
				else if ( UseZalvatroServices && ! _zalvatroServicesConnectionPropertiesViewModel.IsValid ) {
					errorMessage = "Invalid ZalvaTro Services connection properties.";
					isValid = false;
				}
				else if ( UseProxy && ! _proxyConnectionPropertiesViewModel.IsValid ) {
					errorMessage = "Invalid proxy connection properties.";
					isValid = false;
				}
			}

			// All outputs are assigned together at the end, and ErrorMessage is null whenever
			// IsValid is true.
			IsValid = isValid;
			ErrorMessage = errorMessage;
			RestServiceMessage = message;
			RestServiceMessageForeground = messageForeground;
		}


		/// <summary>
		/// The gesture thresholds are stored without range checks; Write maps DragThresholdX and
		/// DragThresholdY to GestureHorizontalThreshold and GestureVerticalThreshold.
		/// </summary>
		private double _dragThresholdX;
		public double DragThresholdX {
			get => _dragThresholdX;
			set {
				if ( _dragThresholdX != value ) {
					_dragThresholdX = value;
					RaisePropertyChanged( "DragThresholdX" );
					MarkDirty();
				}
			}
		}

		private double _dragThresholdY;
		public double DragThresholdY {
			get => _dragThresholdY;
			set {
				if ( _dragThresholdY != value ) {
					_dragThresholdY = value;
					RaisePropertyChanged( "DragThresholdY" );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// The Windows touch counterparts are written to the WindowsTouch settings and, like the
		/// gesture thresholds, have no bounds.
		/// </summary>
		private double _windowsTouchDragThresholdX;
		public double WindowsTouchDragThresholdX {
			get => _windowsTouchDragThresholdX;
			set {
				if ( _windowsTouchDragThresholdX != value ) {
					_windowsTouchDragThresholdX = value;
					RaisePropertyChanged( "WindowsTouchDragThresholdX" );
					MarkDirty();
				}
			}
		}

		private double _windowsTouchDragThresholdY;
		public double WindowsTouchDragThresholdY {
			get => _windowsTouchDragThresholdY;
			set {
				if ( _windowsTouchDragThresholdY != value ) {
					_windowsTouchDragThresholdY = value;
					RaisePropertyChanged( "WindowsTouchDragThresholdY" );
					MarkDirty();
				}
			}
		}

		private double _windowsTouchSwipeSpeedThreshold;
		public double WindowsTouchSwipeSpeedThreshold {
			get => _windowsTouchSwipeSpeedThreshold;
			set {
				if ( _windowsTouchSwipeSpeedThreshold != value ) {
					_windowsTouchSwipeSpeedThreshold = value;
					RaisePropertyChanged( "WindowsTouchSwipeSpeedThreshold" );
					MarkDirty();
				}
			}
		}

		private double _gestureSwipeSpeedThreshold;
		public double GestureSwipeSpeedThreshold {
			get => _gestureSwipeSpeedThreshold;
			set {
				if ( _gestureSwipeSpeedThreshold != value ) {
					_gestureSwipeSpeedThreshold = value;
					RaisePropertyChanged( "GestureSwipeSpeedThreshold" );
					MarkDirty();
				}
			}
		}

		private bool _useWindowsTouch;
		public bool UseWindowsTouch {
			get => _useWindowsTouch;
			set {
				if ( _useWindowsTouch != value ) {
					_useWindowsTouch = value;
					RaisePropertyChanged( "UseWindowsTouch" );
					MarkDirty();
				}
			}
		}

		private bool _watchMemoryUsage;
		public bool WatchMemoryUsage {
			get => _watchMemoryUsage;
			set {
				if ( _watchMemoryUsage != value ) {
					_watchMemoryUsage = value;
					RaisePropertyChanged( "WatchMemoryUsage" );
					MarkDirty();
				}
			}
		}

		private double _memoryUsageThresholdMegabytes;
		public double MemoryUsageThresholdMegabytes {
			get => _memoryUsageThresholdMegabytes;
			set {
				// Raised to at least 20 MB before comparison, so 5 is stored as 20; the value Read
				// derives from bytes passes through this floor too.
				value = Math.Max( value, 20 );
				if ( _memoryUsageThresholdMegabytes != value ) {
					_memoryUsageThresholdMegabytes = value;
					RaisePropertyChanged( "MemoryUsageThresholdMegabytes" );
					MarkDirty();
				}
			}
		}

		private bool _watchNetworkAvailability;
		public bool WatchNetworkAvailability {
			get => _watchNetworkAvailability;
			set {
				if ( _watchNetworkAvailability != value ) {
					_watchNetworkAvailability = value;
					RaisePropertyChanged( "WatchNetworkAvailability" );
					MarkDirty();
				}
			}
		}

		private TimeSpan _networkUnavailabilityThreshold;
		/// <summary>
		/// The unavailability threshold is stored as given, with no bounds.
		/// </summary>
		public TimeSpan NetworkUnavailabilityThreshold {
			get => _networkUnavailabilityThreshold;
			set {
				if ( _networkUnavailabilityThreshold != value ) {
					_networkUnavailabilityThreshold = value;
					RaisePropertyChanged( "NetworkUnavailabilityThreshold" );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// Free text; AvailableNuaActions lists the choices offered, but the setter accepts any
		/// string.
		/// </summary>
		private string _networkUnavailabilityAction;
		public string NetworkUnavailabilityAction {
			get => _networkUnavailabilityAction;
			set {
				if ( _networkUnavailabilityAction != value ) {
					_networkUnavailabilityAction = value;
					RaisePropertyChanged( "NetworkUnavailabilityAction" );
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// A new array on each access holding the two network-unavailability actions offered for
		/// NetworkUnavailabilityAction.
		/// </summary>
		public IEnumerable<string> AvailableNuaActions => new[]
															  {
																  "Restart Service",
																  "Reboot"
															  };
	}
}
