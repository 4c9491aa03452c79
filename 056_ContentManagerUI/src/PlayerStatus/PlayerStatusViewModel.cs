/*
 * Builds the list of machines under a location, or a single machine, that the current user may
 * view. It asks a status retriever to fetch their status asynchronously and adds one grid row per
 * reply or error on the UI thread, updating a progress string as rows arrive. Shown columns come
 * from saved settings or the catalog defaults; the column dialog edits clones that
 * CommitColumnSelections merges back. A dispatcher timer repeats the fetch every N minutes when
 * enabled. Unload, also reached through Cleanup, stops the timer, saves the interval and columns,
 * detaches and disposes the retriever, and cleans up rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ZALVATRO.ContentManagerShared.NetworkMonitor;
using ZalvaTro.UtilWpf.ViewModels;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;

namespace ContentManager.UI.PlayerStatus
{
	public class PlayerStatusViewModel : ViewModelBase, IPlayerStatusViewDialogRequests
	{
		/// <summary>
		/// Column catalog in display order. Default entries are always shown and never offered in
		/// the dialog. The Default, Localized, HasCaption and CanSort values here are copied onto
		/// saved columns in SetDisplayedColumns, so persisted entries take the catalog's current
		/// values.
		/// </summary>
		private static readonly List<StatusColumnViewModel> _allColumns = new List<StatusColumnViewModel>
		{
			new StatusColumnViewModel {Column = StatusColumn.SequenceNumber, HasCaption = false, Default = true},
			new StatusColumnViewModel {Column = StatusColumn.MachineName, Width = 254, Default = true},
			new StatusColumnViewModel {Column = StatusColumn.ApplicationStatus, Width = 110, Default = true},
			new StatusColumnViewModel {Column = StatusColumn.DeviceStatus, Width = 110, Default = true},
			new StatusColumnViewModel {Column = StatusColumn.Version, Width = 110, Default = true},
			new StatusColumnViewModel {Column = StatusColumn.ActiveChannelId},
			new StatusColumnViewModel {Column = StatusColumn.AttributesTime, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.ChannelOverrideChannelId},
			new StatusColumnViewModel {Column = StatusColumn.ChannelOverrideEndDateTime, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.CheckForSoftwareUpdateTime, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.HotSpots},
			new StatusColumnViewModel {Column = StatusColumn.CommandPollingInterval},
			new StatusColumnViewModel {Column = StatusColumn.ConnectionPropertiesHostname},
			new StatusColumnViewModel {Column = StatusColumn.ConnectionPropertiesPath},
			new StatusColumnViewModel {Column = StatusColumn.ConnectionPropertiesPort},
			new StatusColumnViewModel {Column = StatusColumn.ConnectionPropertiesProtocol, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.ConnectionPropertiesUsername},
			new StatusColumnViewModel {Column = StatusColumn.DeploymentId},
			new StatusColumnViewModel {Column = StatusColumn.DeploymentIdExpanded},
			new StatusColumnViewModel {Column = StatusColumn.DeploymentTime, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.DisplayIds},
			new StatusColumnViewModel {Column = StatusColumn.DisplayOffTimeInterval, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.DisplayPort},
			new StatusColumnViewModel {Column = StatusColumn.DisplayType},
			new StatusColumnViewModel {Column = StatusColumn.ZalvatroServicesConnectionPropertiesHostname},
			new StatusColumnViewModel {Column = StatusColumn.ZalvatroServicesConnectionPropertiesUsername},
			new StatusColumnViewModel {Column = StatusColumn.GestureHorizontalThreshold},
			new StatusColumnViewModel {Column = StatusColumn.GestureSwipeVelocityThreshold},
			new StatusColumnViewModel {Column = StatusColumn.GestureVerticalThreshold},
			new StatusColumnViewModel {Column = StatusColumn.HasMigrated53},
			new StatusColumnViewModel {Column = StatusColumn.HostName},
			new StatusColumnViewModel {Column = StatusColumn.IpAddress},
			new StatusColumnViewModel {Column = StatusColumn.IsCommandPollingEnabled},
			new StatusColumnViewModel {Column = StatusColumn.IsDisplayAdjustedOnPowerOn, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.IsDisplayConnected, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.IsDisplayPoweredOn, Width = 45, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.IsHighPriority},
			new StatusColumnViewModel {Column = StatusColumn.IsKeyboardWedgeLogged},
			new StatusColumnViewModel {Column = StatusColumn.IsKeyboardWedgePresent},
			new StatusColumnViewModel {Column = StatusColumn.IsPrincipalApplicationOnDefaultDesktop},
			new StatusColumnViewModel {Column = StatusColumn.IsShareManaged},
			new StatusColumnViewModel {Column = StatusColumn.IsUnsupportedContentRefreshed},
			new StatusColumnViewModel {Column = StatusColumn.LastContentPlayed},
			new StatusColumnViewModel {Column = StatusColumn.LastContentPlayedDate},
			new StatusColumnViewModel {Column = StatusColumn.LastErrorMessage},
			new StatusColumnViewModel {Column = StatusColumn.LastErrorTime, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.LicenseStatus},
			new StatusColumnViewModel {Column = StatusColumn.MacAddress},
			new StatusColumnViewModel {Column = StatusColumn.MemoryUsageThresholdBytes, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.MonitorSerialNumber, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.MonitorVideoInput, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.MulticastIpAddressExpr},
			new StatusColumnViewModel {Column = StatusColumn.MulticastPortExpr},
			new StatusColumnViewModel {Column = StatusColumn.MulticastSyncTypeExpr},
			new StatusColumnViewModel {Column = StatusColumn.MulticastTtl},
			new StatusColumnViewModel {Column = StatusColumn.PlayerHeartbeatInterval},
			new StatusColumnViewModel {Column = StatusColumn.PlayerHeight},
			new StatusColumnViewModel {Column = StatusColumn.PlayerLocationX},
			new StatusColumnViewModel {Column = StatusColumn.PlayerLocationY},
			new StatusColumnViewModel {Column = StatusColumn.PlayerPlatform},
			new StatusColumnViewModel {Column = StatusColumn.PlayerWidth},
			new StatusColumnViewModel {Column = StatusColumn.PlayerWindowState},
			new StatusColumnViewModel {Column = StatusColumn.PollingInterval},
			new StatusColumnViewModel {Column = StatusColumn.ProfileName},
			new StatusColumnViewModel {Column = StatusColumn.RebootTime, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.RemoteCommandsCheckResult, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.RemoteCommandsLastCheckTime, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.RemoteCommandsLastDeploymentTime, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.RemoteCommandsLastErrorMessage},
			new StatusColumnViewModel {Column = StatusColumn.RemoteCommandsLastErrorTime, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.RemoteDeploymentCheckResult, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.RemoteDeploymentIsLogUploadEnabled},
			new StatusColumnViewModel {Column = StatusColumn.RemoteDeploymentIsScreenshotUploadEnabled},
			new StatusColumnViewModel {Column = StatusColumn.RemoteDeploymentLastCheckTime, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.RemoteDeploymentLastDeploymentTime, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.RemoteDeploymentLastErrorMessage},
			new StatusColumnViewModel {Column = StatusColumn.RemoteDeploymentLastErrorTime, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.RemoteDeploymentStatusPollingInterval, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.ScreenHeight},
			new StatusColumnViewModel {Column = StatusColumn.Screenshot, CanSort = false},
			new StatusColumnViewModel {Column = StatusColumn.ScreenshotButton, HasCaption = false, CanSort = false},
			new StatusColumnViewModel {Column = StatusColumn.ScreenshotHeight},
			new StatusColumnViewModel {Column = StatusColumn.ScreenshotInterval, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.ScreenshotWidth},
			new StatusColumnViewModel {Column = StatusColumn.ScreenWidth},
			new StatusColumnViewModel {Column = StatusColumn.SendStatusInterval, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.ServerDeploymentTime, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.ShowChrome},
			new StatusColumnViewModel {Column = StatusColumn.ShowChromeCloseButton},
			new StatusColumnViewModel {Column = StatusColumn.SoftwareUpdateLocationPropertiesHostname},
			new StatusColumnViewModel {Column = StatusColumn.SoftwareUpdateLocationPropertiesPath},
			new StatusColumnViewModel {Column = StatusColumn.SoftwareUpdateLocationPropertiesPort},
			new StatusColumnViewModel {Column = StatusColumn.SoftwareUpdateLocationPropertiesProtocol, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.SoftwareUpdateLocationPropertiesUsername},
			new StatusColumnViewModel {Column = StatusColumn.StatusUpdatedDate, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.TickerSpeed},
			new StatusColumnViewModel {Column = StatusColumn.TvPlayerType, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.TvTunerInput},
			new StatusColumnViewModel {Column = StatusColumn.TvTunerCountryCode},
			new StatusColumnViewModel {Column = StatusColumn.TvTunerTuningSpace},
			new StatusColumnViewModel {Column = StatusColumn.UnsupportedContent},
			new StatusColumnViewModel {Column = StatusColumn.UseDebugListener},
			new StatusColumnViewModel {Column = StatusColumn.UsePlayerMonitor},
			new StatusColumnViewModel {Column = StatusColumn.UseSeparateDesktop},
			new StatusColumnViewModel {Column = StatusColumn.UseSocket},
			new StatusColumnViewModel {Column = StatusColumn.UseWindowsTouch},
			new StatusColumnViewModel {Column = StatusColumn.Volume, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.WantSendLogs},
			new StatusColumnViewModel {Column = StatusColumn.WantSendScreenshot},
			new StatusColumnViewModel {Column = StatusColumn.WantUsePollingScheduleForCommands},
			new StatusColumnViewModel {Column = StatusColumn.WhenActiveChannelChanged, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.WhenLogsLastSent, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.WhenReceived, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.WhenSoftwareUpdateLastChecked, Localized = true},
			new StatusColumnViewModel {Column = StatusColumn.WindowsTouchDragThresholdX},
			new StatusColumnViewModel {Column = StatusColumn.WindowsTouchDragThresholdY},
			new StatusColumnViewModel {Column = StatusColumn.WindowsTouchSwipeSpeedThreshold}
		};

		/// <summary>
		/// Machines the user may view, in sequence order. Its Count is the total shown in the
		/// progress text and the list handed to the retriever.
		/// </summary>
		private readonly List<Machine> _machineList = new List<Machine>();
		/// <summary>
		/// UniqueIds that produced a row in the current pass. Because it is a set, a second row for
		/// the same id leaves the progress count unchanged.
		/// </summary>
		private readonly ISet<Guid> _machinesRetrieved = new HashSet<Guid>();
		/// <summary>
		/// Maps a machine UniqueId to the 1-based number assigned when the list was built; rows
		/// look it up by deployment identifier.
		/// </summary>
		private readonly Dictionary<Guid, int> _machineSequenceMap = new Dictionary<Guid, int>();
		private readonly ObservableCollection<PlayerStatusRowViewModel> _statusRowData = new ObservableCollection<PlayerStatusRowViewModel>();
		private readonly List<StatusColumnViewModel> _selectedColumns = new List<StatusColumnViewModel>();
		/// <summary>
		/// Clones shown in the column dialog, rebuilt on every read of ColumnsForSelectionDialog;
		/// SelectAll, SelectNone and CommitColumnSelections work on this collection.
		/// </summary>
		private readonly ObservableCollection<StatusColumnViewModel> _columnsForSelectionDialog = new ObservableCollection<StatusColumnViewModel>();
		/// <summary>
		/// A DispatcherTimer ticks on the UI thread, so Timer_Tick can clear the bound row
		/// collection directly.
		/// </summary>
		private readonly DispatcherTimer _timer = new DispatcherTimer();

		private readonly IStatusRetriever _statusRetriever;
		private readonly IStatusSettings _settings;
		private readonly IDataLookupHelper _dataHelper;

		/// <summary>
		/// Minutes between automatic fetches; only used while _refreshOnInterval is true.
		/// </summary>
		private int _refreshInterval = 5;
		private ILevel _machineOrLocation;
		/// <summary>
		/// Pending target set by SetSelectedLocationOrMachine and swapped in by the next Refresh.
		/// </summary>
		private ILevel _selectedMachineOrLocation;
		private string _progressText;

		private ICommand _selectAllCommand;
		private ICommand _selectNoneCommand;
		private ICommand _refreshCommand;
		private ICommand _unloadCommand;

		private bool _refreshOnInterval;

		/// <summary>
		/// Passing null retriever and settings makes the main constructor create the default
		/// implementations.
		/// </summary>
		public PlayerStatusViewModel(ILevel machineOrLocation, IDataLookupHelper dataHelper)
			: this(null, null, machineOrLocation, dataHelper)
		{
		}

		public PlayerStatusViewModel(IStatusRetriever statusRetriever, IStatusSettings settings, ILevel machineOrLocation, IDataLookupHelper dataHelper)
		{
			_settings = settings ?? new PlayerStatusSettings();
			_dataHelper = dataHelper ?? throw new ArgumentNullException("dataHelper");
			_machineOrLocation = machineOrLocation ?? throw new ArgumentNullException("machineOrLocation");
			_statusRetriever = statusRetriever ?? new PlayerStatusRetriever();
			// Handlers are attached before the first fetch at the end of the constructor.
			_statusRetriever.StatusReceived += Retriever_StatusReceived;
			_statusRetriever.StatusError += Retriever_StatusError;
			ScreenshotViewModel = new PlayerStatusScreenshotViewModel(dataHelper, this);
			_timer.Tick += Timer_Tick;

			// Saved columns win; an empty saved list is treated like null and falls back to the
			// catalog defaults.
			if (_settings.ColumnSettings != null && _settings.ColumnSettings.Count > 0)
			{
				SetDisplayedColumns(_settings.ColumnSettings);
			}
			else
			{
				_selectedColumns.AddRange(_allColumns.Where(s => s.Default));
			}

			// A stored interval of zero means auto-refresh is off, which is what Unload writes
			// when it is disabled; a positive value restores the interval and the flag and starts
			// the timer.
			if (_settings.StatusRefreshInterval > 0)
			{
				_refreshInterval = _settings.StatusRefreshInterval;
				_refreshOnInterval = true;
				ToggleTimer();
			}

			// Must run before PopulateStatus, which sends _machineList to the retriever and uses
			// its Count for progress.
			GenerateMachineList();
			PopulateStatus();
		}

		public ObservableCollection<PlayerStatusRowViewModel> StatusRows
		{
			get { return _statusRowData; }
		}
		public PlayerStatusScreenshotViewModel ScreenshotViewModel { get; private set; }

		/// <summary>
		/// A non-positive value is ignored but the change is still raised, so a bound field
		/// re-reads the kept value; typing 0 while it is 5 shows 5 again.
		/// </summary>
		public int RefreshInterval
		{
			get { return _refreshInterval; }
			set
			{
				if (value != _refreshInterval)
				{
					if (value > 0)
					{
						_refreshInterval = value;
						RestartTimer();
					}
					RaisePropertyChanged("RefreshInterval");
				}
			}
		}

		public bool RefreshOnInterval
		{
			get { return _refreshOnInterval; }
			set
			{
				if (value != _refreshOnInterval)
				{
					_refreshOnInterval = value;
					RaisePropertyChanged("RefreshOnInterval");
					// Starts or stops the timer to match the new flag.
					ToggleTimer();
				}
			}
		}

		public string ProgressText
		{
			get { return _progressText; }
			private set
			{
				if (value != _progressText)
				{
					_progressText = value;
					RaisePropertyChanged("ProgressText");
				}
			}
		}

		public string MachineOrLocationName
		{
			// Null-conditional, although the constructor and Refresh only ever assign non-null
			// levels.
			get { return _machineOrLocation?.Name; }
		}

		public ICommand SelectAllCommand
		{
			// Commands are created on first access and cached; the can-execute checks read the
			// dialog collection.
			get { return _selectAllCommand ?? (_selectAllCommand = new RelayCommand(SelectAll, CanSelectAll)); }
		}

		public ICommand SelectNoneCommand
		{
			get { return _selectNoneCommand ?? (_selectNoneCommand = new RelayCommand(SelectNone, CanSelectNone)); }
		}

		public ICommand RefreshCommand
		{
			get { return _refreshCommand ?? (_refreshCommand = new RelayCommand(Refresh)); }
		}

		public ICommand UnloadCommand
		{
			get { return _unloadCommand ?? (_unloadCommand = new RelayCommand(Unload)); }
		}

		public IEnumerable<StatusColumnViewModel> GetColumnsToDisplay()
		{
			return _selectedColumns;
		}

		/// <summary>
		/// Rebuilds the selection: first, catalog defaults the input does not contain (by the
		/// column type's own equality), then each input column whose Column value exists in the
		/// catalog, with its flags refreshed and Selected set. Input with only an IpAddress column
		/// yields the five defaults in catalog order followed by IpAddress.
		/// </summary>
		public void SetDisplayedColumns(IEnumerable<StatusColumnViewModel> columns)
		{
			_selectedColumns.Clear();
			var defaultColumns = new List<StatusColumnViewModel>(_allColumns.Where(s => s.Default));
			var columnSet = new HashSet<StatusColumnViewModel>(columns);

			foreach (var c in defaultColumns)
			{
				if (!columnSet.Contains(c))
				{
					_selectedColumns.Add(c);
				}
			}

			foreach (var col in columns)
			{
				// Input columns with no catalog match are dropped.
				var match = _allColumns.FirstOrDefault(c => c.Column == col.Column);
				if (match != null)
				{
					col.Selected = true;
					col.Default = match.Default;
					col.Localized = match.Localized;
					col.HasCaption = match.HasCaption;
					col.CanSort = match.CanSort;
					_selectedColumns.Add(col);
				}
			}
		}

		/// <summary>
		/// The getter has a side effect: it clears and refills the shared collection with fresh
		/// clones of the non-default catalog columns, ticking those already selected. Every read
		/// therefore discards unsaved ticks, and the same instance is returned each time.
		/// </summary>
		public IEnumerable<StatusColumnViewModel> ColumnsForSelectionDialog
		{
			get
			{
				_columnsForSelectionDialog.Clear();
				foreach (var col in _allColumns.Where(s => !s.Default))
				{
					var clone = (StatusColumnViewModel) col.Clone();
					if (_selectedColumns.Contains(clone))
					{
						clone.Selected = true;
					}
					_columnsForSelectionDialog.Add(clone);
				}
				return _columnsForSelectionDialog;
			}
		}

		/// <summary>
		/// Expects the dialog collection to have been filled through ColumnsForSelectionDialog.
		/// Non-default columns no longer ticked are removed, kept ones stay in place, and newly
		/// ticked ones are appended at the end.
		/// </summary>
		public void CommitColumnSelections()
		{
			// Snapshot taken before removals, so the append step compares against the selection as
			// it was.
			var currentColumns = new HashSet<StatusColumnViewModel>(_selectedColumns);
			var newColumns = new HashSet<StatusColumnViewModel>(_columnsForSelectionDialog.Where(s => s.Selected));
			var columnsToRemove = new List<StatusColumnViewModel>();

			foreach (var col in _selectedColumns)
			{
				if (!col.Default && !newColumns.Contains(col))
				{
					columnsToRemove.Add(col);
				}
				else
				{
					col.Selected = true; // Keep on for next time around
				}
			}

			// Removal happens after the loop because changing a List during its foreach throws.
			foreach (var col in columnsToRemove)
			{
				_selectedColumns.Remove(col);
			}

			foreach (var col in _columnsForSelectionDialog.Where(s => s.Selected))
			{
				if (!currentColumns.Contains(col))
				{
					// A clone is stored because the dialog's instances are thrown away on the next
					// read of ColumnsForSelectionDialog.
					_selectedColumns.Add((StatusColumnViewModel) col.Clone());
				}
			}
		}

		public void SetSelectedLocationOrMachine(ILevel machineOrLocation)
		{
			// Only records the target; Refresh swaps it in, rebuilds the machine list and fetches.
			_selectedMachineOrLocation = machineOrLocation ?? throw new ArgumentNullException("machineOrLocation");
			Refresh();
		}

		/// <summary>
		/// Numbering restarts at 1 and advances only for permitted machines, so numbers stay
		/// contiguous: three machines with the second hidden are numbered 1 and 2.
		/// </summary>
		private void GenerateMachineList()
		{
			_machineList.Clear();
			var sequenceNumber = 1;
			if (_machineOrLocation is Location location)
			{
				location.IterateMachines((Machine machine, out bool keepGoing) =>
				{
					sequenceNumber = AddAllowedMachineToList(_dataHelper, sequenceNumber, machine);
					// Set true every time so iteration visits all machines.
					keepGoing = true;
				});
			}
			else if (_machineOrLocation is Machine machine)
			{
				// A level that is neither Location nor Machine leaves the list empty.
				sequenceNumber = AddAllowedMachineToList(_dataHelper, sequenceNumber, machine);
			}
		}

		private int AddAllowedMachineToList(IDataLookupHelper dataHelper, int sequenceNumber, Machine machine)
		{
			// Administrators skip the per-machine channel check. The returned number is the next
			// one to use and grows only when a machine is added.
			var isAdmin = dataHelper.IsAdministrator;
			var user = dataHelper.User;
			if (isAdmin || PermissionsManager.CanViewChannel(user, machine, dataHelper))
			{
				_machineList.Add(machine);
				_machineSequenceMap[machine.UniqueId] = sequenceNumber++;
			}
			return sequenceNumber;
		}

		private void PopulateStatus()
		{
			// Each pass, manual, timer or location change, starts from an empty grid and a 0-of-N
			// progress.
			_statusRowData.Clear();
			_machinesRetrieved.Clear();
			// The resource format receives the retrieved count and the total.
			var progressFormat = (string) System.Windows.Application.Current.FindResource("status-Progress");
			ProgressText = string.Format(progressFormat, 0, _machineList.Count);

			var statusDataItems = StatusDataItems.MachineStatusDataItems;
			// Screenshot data is requested only when the Screenshot column is shown; its flag is
			// OR-ed onto the machine data items.
			var screenshotRequested = _selectedColumns.Any(x => x.Column == StatusColumn.Screenshot);
			if (screenshotRequested) statusDataItems |= StatusDataItems.Screenshot;

			// Returns at once; results arrive through StatusReceived and StatusError.
			_statusRetriever.FetchStatusDataAsync(statusDataItems, _machineList);
		}

		/// <summary>
		/// Replies may come off the UI thread, so the row is added through the dispatcher because
		/// the bound collection must change on the UI thread. Replies with null StatusData add no
		/// row and do not count toward progress.
		/// </summary>
		private void Retriever_StatusReceived(object sender, PlayerStatusEventArgs e)
		{
			if (e.StatusData != null)
			{
				DispatcherHelper.CheckBeginInvokeOnUI(() =>
				{
					AddStatusRow(e.StatusData);
				});
			}
		}

		/// <summary>
		/// A failed request still yields a row built from the request alone, so the machine appears
		/// and progress advances.
		/// </summary>
		private void Retriever_StatusError(object sender, MachineStatusDataRequestErrorEventArgs e)
		{
			if (e.MachineStatusRequest != null)
			{
				DispatcherHelper.CheckBeginInvokeOnUI(() =>
				{
					var data = new MachineStatusData(e.MachineStatusRequest);
					AddStatusRow(data);
				});
			}
		}

		private void AddStatusRow(MachineStatusData statusData)
		{
			var deploymentId = statusData.StatusRequest.DeploymentIdentifier.UniqueId;
			// With no map entry TryGetValue leaves 0, so the row gets sequence number 0.
			_machineSequenceMap.TryGetValue(deploymentId, out var sequenceNumber);
			var row = new PlayerStatusRowViewModel(statusData, sequenceNumber);

			var progressFormat = (string) System.Windows.Application.Current.FindResource("status-Progress");
			_statusRowData.Add(row);
			_machinesRetrieved.Add(deploymentId);
			// After the third distinct machine out of ten, the format gets 3 and 10.
			ProgressText = string.Format(progressFormat, _machinesRetrieved.Count, _machineList.Count);
		}

		private bool CanSelectAll()
		{
			// Enabled only while at least one dialog column is unticked.
			var toSelectCount = _columnsForSelectionDialog.Count(s => !s.Selected);
			return toSelectCount > 0;
		}

		private void SelectAll()
		{
			foreach (var col in _columnsForSelectionDialog)
			{
				col.Selected = true;
			}
		}

		private bool CanSelectNone()
		{
			// Enabled only while at least one dialog column is ticked.
			var toDeselectCount = _columnsForSelectionDialog.Count(s => s.Selected);
			return toDeselectCount > 0;
		}

		private void SelectNone()
		{
			foreach (var col in _columnsForSelectionDialog)
			{
				col.Selected = false;
			}
		}

		private void Refresh()
		{
			// The target changes only when the pending level is a different object; otherwise this
			// just re-fetches. Clearing the pending level keeps later refreshes from rebuilding
			// again.
			if (_selectedMachineOrLocation != null && !ReferenceEquals(_selectedMachineOrLocation, _machineOrLocation))
			{
				_machineOrLocation = _selectedMachineOrLocation;
				_selectedMachineOrLocation = null;
				GenerateMachineList();
				// The name is derived from _machineOrLocation, so the binding is told it changed.
				RaisePropertyChanged("MachineOrLocationName");
			}

			PopulateStatus();
		}

		private void Unload()
		{
			// The refresh timer is stopped so no tick reaches the disposed retriever.
			_timer.Stop();

			if (_settings != null)
			{
				// Saving 0 when auto-refresh is off makes the next constructor leave the timer
				// stopped. The live _selectedColumns list is stored, not a copy.
				_settings.StatusRefreshInterval = RefreshOnInterval ? RefreshInterval : 0;
				_settings.ColumnSettings = _selectedColumns;
			}

			if (_statusRetriever != null)
			{
				// Handlers are detached before Dispose so a late reply cannot add a row.
				_statusRetriever.StatusReceived -= Retriever_StatusReceived;
				_statusRetriever.StatusError -= Retriever_StatusError;
				_statusRetriever.Dispose();
			}

			foreach (var row in StatusRows)
			{
				// Each row releases its own resources through CleanUp.
				row.CleanUp();
			}
		}

		public override void Cleanup()
		{
			base.Cleanup();
			// Disposal runs whether the view triggers UnloadCommand or the locator calls Cleanup.
			Unload();
		}

		/// <summary>
		/// Starts or stops the timer to match RefreshOnInterval, applying the current interval in
		/// minutes.
		/// </summary>
		private void ToggleTimer()
		{
			if (RefreshOnInterval)
			{
				_timer.Interval = TimeSpan.FromMinutes(RefreshInterval);
				_timer.Start();
			}
			else
			{
				_timer.Stop();
			}
		}

		/// <summary>
		/// Acts only while auto-refresh is on; stopping and starting resets the countdown to the
		/// new interval.
		/// </summary>
		private void RestartTimer()
		{
			if (RefreshOnInterval)
			{
				_timer.Stop();
				_timer.Interval = TimeSpan.FromMinutes(RefreshInterval);
				_timer.Start();
			}
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			// Re-fetches the current machine list; a pending selection is applied only by Refresh.
			PopulateStatus();
		}

		public event EventHandler<ShowBrowseDialogEventArgs> ShowFileSaveDialogRequested;

		/// <summary>
		/// Raises the request synchronously and returns the Path the handler left on the args; with
		/// no subscriber the args come back untouched. The string passed is the PNG file filter.
		/// </summary>
		public string ShowFileSaveDialog()
		{
			var ea = new ShowBrowseDialogEventArgs("PNG (*.png)");
			ShowFileSaveDialogRequested?.Invoke(this, ea);
			return ea.Path;
		}
	}
}
