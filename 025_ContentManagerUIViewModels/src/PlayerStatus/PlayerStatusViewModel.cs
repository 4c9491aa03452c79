/*
 * Drives a player status grid. It picks the machines under a location, or a single machine, that
 * the current user may see and numbers them. It then asks a status retriever to fetch their status
 * and turns each reply or error into a row, updating a progress text built from the retrieved
 * count and the machine count. Replies arrive on a background thread and are moved to the UI
 * thread before rows are added. A column catalog, the saved column settings and a selection dialog
 * decide which columns show, and a DispatcherTimer can repeat the fetch. The machine list must be
 * built before any fetch, because both the fetch and the progress count read it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.Shared;
using ZalvaTro.UtilWpf.ViewModels;
using GalaSoft.MvvmLight.Threading;
using ZALVATRO.ContentManagerShared.NetworkMonitor;

namespace ContentManager.UI.ViewModels.PlayerStatus
{
    /// <summary>
    /// AllColumns is the fixed catalog that every column choice is checked against. Only five
    /// entries are marked Default: SequenceNumber, MachineName, ApplicationStatus, DeviceStatus and
    /// Version. Default columns are always displayed and never offered in the selection dialog.
    /// </summary>
    public class PlayerStatusViewModel : MvvmViewModelBase, IPlayerStatusViewDialogRequests
    {
        /// <summary>
        /// All available status columns
        /// </summary>
        private static readonly List<StatusColumnViewModel> AllColumns = new List<StatusColumnViewModel>()
        {
            new StatusColumnViewModel() { Column = StatusColumn.SequenceNumber,                                     HasCaption = false, Default = true },
            new StatusColumnViewModel() { Column = StatusColumn.MachineName,                                        Width = 254, Default = true },
            new StatusColumnViewModel() { Column = StatusColumn.ApplicationStatus,                                  Width = 110, Default = true },
            new StatusColumnViewModel() { Column = StatusColumn.DeviceStatus,                                       Width = 110, Default = true },
            new StatusColumnViewModel() { Column = StatusColumn.Version,                                            Width = 110, Default = true },
            new StatusColumnViewModel() { Column = StatusColumn.ActiveChannelId,                                    },
            new StatusColumnViewModel() { Column = StatusColumn.AttributesTime,                                     Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.ChannelOverrideChannelId,                           },
            new StatusColumnViewModel() { Column = StatusColumn.ChannelOverrideEndDateTime,                         Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.CheckForSoftwareUpdateTime,                         Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.HotSpots,                                           },
            new StatusColumnViewModel() { Column = StatusColumn.CommandPollingInterval,                             },
            new StatusColumnViewModel() { Column = StatusColumn.ConnectionPropertiesHostname,                       },
            new StatusColumnViewModel() { Column = StatusColumn.ConnectionPropertiesPath,                           },
            new StatusColumnViewModel() { Column = StatusColumn.ConnectionPropertiesPort,                           },
            new StatusColumnViewModel() { Column = StatusColumn.ConnectionPropertiesProtocol,                       Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.ConnectionPropertiesUsername,                       },
            new StatusColumnViewModel() { Column = StatusColumn.DeploymentId,                                       },
            new StatusColumnViewModel() { Column = StatusColumn.DeploymentIdExpanded,                               },
            new StatusColumnViewModel() { Column = StatusColumn.DeploymentTime,                                     Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.DisplayIds,                                         },
            new StatusColumnViewModel() { Column = StatusColumn.DisplayOffTimeInterval,                             Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.DisplayPort,                                        },
            new StatusColumnViewModel() { Column = StatusColumn.DisplayType,                                        },
            new StatusColumnViewModel() { Column = StatusColumn.ZalvatroServicesConnectionPropertiesHostname,            },
            new StatusColumnViewModel() { Column = StatusColumn.ZalvatroServicesConnectionPropertiesUsername,            },
            new StatusColumnViewModel() { Column = StatusColumn.GestureHorizontalThreshold,                         },
            new StatusColumnViewModel() { Column = StatusColumn.GestureSwipeVelocityThreshold,                      },
            new StatusColumnViewModel() { Column = StatusColumn.GestureVerticalThreshold,                           },
            new StatusColumnViewModel() { Column = StatusColumn.HasMigrated53,                                      },
            new StatusColumnViewModel() { Column = StatusColumn.HostName,                                           },
            new StatusColumnViewModel() { Column = StatusColumn.IpAddress,                                          },
            new StatusColumnViewModel() { Column = StatusColumn.IsCommandPollingEnabled,                            },
            new StatusColumnViewModel() { Column = StatusColumn.IsDisplayAdjustedOnPowerOn,                         Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.IsDisplayConnected,                                 Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.IsDisplayPoweredOn,                                 Width = 45, Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.IsHighPriority,                                     },
            new StatusColumnViewModel() { Column = StatusColumn.IsKeyboardWedgeLogged,                              },
            new StatusColumnViewModel() { Column = StatusColumn.IsKeyboardWedgePresent,                             },
            new StatusColumnViewModel() { Column = StatusColumn.IsPrincipalApplicationOnDefaultDesktop,             },
            new StatusColumnViewModel() { Column = StatusColumn.IsShareManaged,                                     },
            new StatusColumnViewModel() { Column = StatusColumn.IsUnsupportedContentRefreshed,                      },
            new StatusColumnViewModel() { Column = StatusColumn.LastContentPlayed,                                  },
            new StatusColumnViewModel() { Column = StatusColumn.LastContentPlayedDate,                              },
            new StatusColumnViewModel() { Column = StatusColumn.LastErrorMessage,                                   },
            new StatusColumnViewModel() { Column = StatusColumn.LastErrorTime,                                      Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.LicenseStatus,                                      },
            new StatusColumnViewModel() { Column = StatusColumn.MacAddress,                                         },
            new StatusColumnViewModel() { Column = StatusColumn.MemoryUsageThresholdBytes,                          Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.MonitorSerialNumber,                                Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.MonitorVideoInput,                                  Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.MulticastIpAddressExpr,                             },
            new StatusColumnViewModel() { Column = StatusColumn.MulticastPortExpr,                                  },
            new StatusColumnViewModel() { Column = StatusColumn.MulticastSyncTypeExpr,                              },
            new StatusColumnViewModel() { Column = StatusColumn.MulticastTtl,                                       },
            new StatusColumnViewModel() { Column = StatusColumn.PlayerHeartbeatInterval,                            },
            new StatusColumnViewModel() { Column = StatusColumn.PlayerHeight,                                       },
            new StatusColumnViewModel() { Column = StatusColumn.PlayerLocationX,                                    },
            new StatusColumnViewModel() { Column = StatusColumn.PlayerLocationY,                                    },
            new StatusColumnViewModel() { Column = StatusColumn.PlayerPlatform,                                     },
            new StatusColumnViewModel() { Column = StatusColumn.PlayerWidth,                                        },
            new StatusColumnViewModel() { Column = StatusColumn.PlayerWindowState,                                  },
            new StatusColumnViewModel() { Column = StatusColumn.PollingInterval,                                    },
            new StatusColumnViewModel() { Column = StatusColumn.ProfileName,                                        },
            new StatusColumnViewModel() { Column = StatusColumn.RebootTime,                                         Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.RemoteCommandsCheckResult,                          Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.RemoteCommandsLastCheckTime,                        Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.RemoteCommandsLastDeploymentTime,                   Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.RemoteCommandsLastErrorMessage,                     },
            new StatusColumnViewModel() { Column = StatusColumn.RemoteCommandsLastErrorTime,                        Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.RemoteDeploymentCheckResult,                        Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.RemoteDeploymentIsLogUploadEnabled,                 },
            new StatusColumnViewModel() { Column = StatusColumn.RemoteDeploymentIsScreenshotUploadEnabled,          },
            new StatusColumnViewModel() { Column = StatusColumn.RemoteDeploymentLastCheckTime,                      Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.RemoteDeploymentLastDeploymentTime,                 Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.RemoteDeploymentLastErrorMessage,                   },
            new StatusColumnViewModel() { Column = StatusColumn.RemoteDeploymentLastErrorTime,                      Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.RemoteDeploymentStatusPollingInterval,              Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.ScreenHeight,                                       },
            new StatusColumnViewModel() { Column = StatusColumn.Screenshot,                                         CanSort = false },
            new StatusColumnViewModel() { Column = StatusColumn.ScreenshotButton,                                   HasCaption = false, CanSort = false },
            new StatusColumnViewModel() { Column = StatusColumn.ScreenshotHeight,                                   },
            new StatusColumnViewModel() { Column = StatusColumn.ScreenshotInterval,                                 Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.ScreenshotWidth,                                    },
            new StatusColumnViewModel() { Column = StatusColumn.ScreenWidth,                                        },
            new StatusColumnViewModel() { Column = StatusColumn.SendStatusInterval,                                 Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.ServerDeploymentTime,                               Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.ShowChrome,                                         },
            new StatusColumnViewModel() { Column = StatusColumn.ShowChromeCloseButton,                              },
            new StatusColumnViewModel() { Column = StatusColumn.SoftwareUpdateLocationPropertiesHostname,           },
            new StatusColumnViewModel() { Column = StatusColumn.SoftwareUpdateLocationPropertiesPath,               },
            new StatusColumnViewModel() { Column = StatusColumn.SoftwareUpdateLocationPropertiesPort,               },
            new StatusColumnViewModel() { Column = StatusColumn.SoftwareUpdateLocationPropertiesProtocol,           Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.SoftwareUpdateLocationPropertiesUsername,           },
            new StatusColumnViewModel() { Column = StatusColumn.StatusUpdatedDate,                                 Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.TickerSpeed,                                        },
            new StatusColumnViewModel() { Column = StatusColumn.TvPlayerType,                                       Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.TvTunerInput,                                       },
            new StatusColumnViewModel() { Column = StatusColumn.TvTunerCountryCode,                                 },
            new StatusColumnViewModel() { Column = StatusColumn.TvTunerTuningSpace,                                 },
            new StatusColumnViewModel() { Column = StatusColumn.UnsupportedContent,                                 },
            new StatusColumnViewModel() { Column = StatusColumn.UseDebugListener,                                   },
            new StatusColumnViewModel() { Column = StatusColumn.UsePlayerMonitor,                                   },
            new StatusColumnViewModel() { Column = StatusColumn.UseSeparateDesktop,                                 },
            new StatusColumnViewModel() { Column = StatusColumn.UseSocket,                                          },
            new StatusColumnViewModel() { Column = StatusColumn.UseWindowsTouch,                                    },
            new StatusColumnViewModel() { Column = StatusColumn.Volume,                                             Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.WantSendLogs,                                       },
            new StatusColumnViewModel() { Column = StatusColumn.WantSendScreenshot,                                 },
            new StatusColumnViewModel() { Column = StatusColumn.WantUsePollingScheduleForCommands,                  },
            new StatusColumnViewModel() { Column = StatusColumn.WhenActiveChannelChanged,                           Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.WhenLogsLastSent,                                   Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.WhenReceived,                                       Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.WhenSoftwareUpdateLastChecked,                      Localized = true },
            new StatusColumnViewModel() { Column = StatusColumn.WindowsTouchDragThresholdX,                         },
            new StatusColumnViewModel() { Column = StatusColumn.WindowsTouchDragThresholdY,                         },
            new StatusColumnViewModel() { Column = StatusColumn.WindowsTouchSwipeSpeedThreshold,                    },
        };

        /// <summary>
        /// The status retriever.
        /// </summary>
        private readonly IStatusRetriever _statusRetriever;

        /// <summary>
        /// Status settings
        /// </summary>
        private readonly IStatusSettings _settings;

        /// <summary>
        /// List of machines to fetch status for.
        /// </summary>
        private readonly List<Machine> _machineList = new List<Machine>();

        /// <summary>
        /// Dictionary of machine GUIDs mapped to their sequence numbers.
        /// </summary>
        private readonly IDictionary<Guid, int> _machineSequenceMap = new Dictionary<Guid, int>();
        
        /// <summary>
        /// Set of all machines data that has been retrieved so far.
        /// </summary>
        private readonly ISet<Guid> _machinesRetrieved = new HashSet<Guid>();

        /// <summary>
        /// The data helper.
        /// </summary>
        private readonly IDataLookupHelper _dataHelper;

        /// <summary>
        /// Status row viewmodels
        /// </summary>
        private readonly ObservableCollection<PlayerStatusRowViewModel> _statusRowData = new ObservableCollection<PlayerStatusRowViewModel>();
 
        /// <summary>
        /// The list of columns to display
        /// </summary>
        private readonly List<StatusColumnViewModel> _selectedColumns = new List<StatusColumnViewModel>();

        /// <summary>
        /// Columns to display in the selection dialog
        /// </summary>
        private readonly ObservableCollection<StatusColumnViewModel> _columnsForSelectionDialog = new ObservableCollection<StatusColumnViewModel>();

        /// <summary>
        /// The timer
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer();

        /// <summary>
        /// The machine or location
        /// </summary>
        private ILevel _machineOrLocation;

        /// <summary>
        /// The refresh interval (in minutes)
        /// </summary>
        private int _refreshInterval = 5;

        /// <summary>
        /// The selected _machine or location
        /// </summary>
        private ILevel _selectedMachineOrLocation;

        /// <summary>
        /// The progress text
        /// </summary>
        private string _progressText;

        #region relay commands

        /// <summary>
        /// Backing fields for the commands. Each one is created on first read of its public
        /// property and reused after that, so NotifyCanExecuteChanged reaches the same instance
        /// that the view bound to.
        /// </summary>
        private IRelayCommand _selectAllCommand;
        private IRelayCommand _selectNoneCommand;
        private IRelayCommand _refreshCommand;
        private IRelayCommand _unloadCommand;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PlayerStatusViewModel" /> class.
        /// </summary>
        /// <param name="statusRetriever">Status retriever.</param>
        /// <param name="settings">The status settings.</param>
        /// <param name="machineOrLocation">The machine or location for which to show status.</param>
        /// <param name="dataHelper">The data helper.</param>
        /// <exception cref="ArgumentNullException">When a required parameter is null.</exception>
        public PlayerStatusViewModel(
            IStatusRetriever statusRetriever,
            IStatusSettings settings,
            ILevel machineOrLocation,
            IDataLookupHelper dataHelper)
        {
            // Each dependency is checked before it is used. A null argument throws
            // ArgumentNullException before any event is subscribed or any fetch is started.
            _statusRetriever = statusRetriever ?? throw new ArgumentNullException(nameof(statusRetriever));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _dataHelper = dataHelper ?? throw new ArgumentNullException(nameof(dataHelper));
            _machineOrLocation = machineOrLocation ?? throw new ArgumentNullException(nameof(machineOrLocation));
            // Both handlers must be attached before PopulateStatus runs at the end of the
            // constructor. Otherwise replies or errors from the first fetch could arrive with
            // nobody listening, and those rows would be missing.
            _statusRetriever.StatusReceived += Retriever_StatusReceived;
            _statusRetriever.StatusError += Retriever_StatusError;

            // The screenshot view model shares the same retriever and data helper and also
            // receives this view model. Unload later disposes that shared retriever.
            ScreenshotViewModel = new PlayerStatusScreenshotViewModel(
                statusRetriever,
                dataHelper,
                this);

            // The tick handler is attached here, but the timer only starts once ToggleTimer or
            // RestartTimer runs with RefreshOnInterval true.
            _timer.Tick += Timer_Tick;

            // Default displayed columns
            if (_settings.ColumnSettings != null && _settings.ColumnSettings.Count > 0)
            {
                // Saved columns go through SetDisplayedColumns. That method puts back any default
                // column the saved list lacks and refreshes each saved column's flags from the
                // catalog.
                SetDisplayedColumns(_settings.ColumnSettings);
            }
            else
            {
                // With no saved columns, only the five catalog entries marked Default are shown,
                // in catalog order.
                _selectedColumns.AddRange(AllColumns.Where(s => s.Default));
            }

            // Default refresh interval
            if (_settings.StatusRefreshInterval > 0)
            {
                // A saved interval above zero means timed refresh was on, because
                // SaveRefreshIntervalSetting stores 0 when it is off. Example: a saved 10 sets the
                // interval to 10 minutes and starts the timer. A saved 0 leaves the field's
                // default of 5 and the timer stopped.
                _refreshInterval = _settings.StatusRefreshInterval;
                // The backing field is set directly rather than through RefreshOnInterval. This
                // avoids writing the setting back and raising PropertyChanged while the object is
                // still being built.
                _refreshOnInterval = true;
                ToggleTimer();
            }

            // The order matters. GenerateMachineList fills _machineList and the sequence map,
            // which PopulateStatus then uses for the progress count and the fetch request.
            GenerateMachineList();
            PopulateStatus();
        }

        /// <summary>
        /// Gets the status rows
        /// </summary>
        /// <value>The status rows.</value>
        public ObservableCollection<PlayerStatusRowViewModel> StatusRows => _statusRowData;

        /// <summary>
        /// Gets the screenshot viewmodel
        /// </summary>
        public PlayerStatusScreenshotViewModel ScreenshotViewModel { get; private set; }

        #region timer intervals

        /// <summary>
        /// Gets or sets the refresh interval (in minutes)
        /// </summary>
        /// <value>The refresh interval.</value>
        public int RefreshInterval
        {
            // The interval is counted in minutes and handed to TimeSpan.FromMinutes when the timer
            // is set up.
            get => _refreshInterval;
            set
            {
                // Only values above zero are stored. For zero or a negative value the field keeps
                // its old value, but the setting is still saved and PropertyChanged still fires. A
                // bound control then reads the old value back; for example, entering 0 over 5
                // leaves the display at 5.
                if (value != _refreshInterval)
                {
                    if (value > 0)
                    {
                        _refreshInterval = value;
                        // RestartTimer does nothing when timed refresh is off. The new interval
                        // then takes effect the next time ToggleTimer starts the timer.
                        RestartTimer();
                    }

                    SaveRefreshIntervalSetting();
                    OnPropertyChanged(nameof(RefreshInterval));
                }
            }
        }

        /// <summary>
        /// Backing field for RefreshOnInterval. The constructor also sets it directly when a saved
        /// interval above zero is found.
        /// </summary>
        private bool _refreshOnInterval;

        /// <summary>
        /// Gets or sets a value indicating whether to refresh status information on a timer-based interval
        /// </summary>
        /// <value><c>true</c> to refresh on interval; otherwise, <c>false</c>.</value>
        public bool RefreshOnInterval
        {
            get => _refreshOnInterval;
            set
            {
                if (value != _refreshOnInterval)
                {
                    // The field must be updated before SaveRefreshIntervalSetting and ToggleTimer,
                    // because both read RefreshOnInterval. Turning it off saves 0 and stops the
                    // timer; turning it on saves the current interval and starts the timer with
                    // it.
                    _refreshOnInterval = value;
                    SaveRefreshIntervalSetting();
                    OnPropertyChanged(nameof(RefreshOnInterval));
                    ToggleTimer();
                }
            }
        }

        #endregion

        /// <summary>
        /// Bound to the progress indicator.
        /// Gets or sets the "players x/y" text.
        /// </summary>
        /// <value>The progress text.</value>
        public string ProgressText
        {
            get => _progressText;
            // Set from PopulateStatus, which resets it to zero retrieved, and from AddStatusRow
            // after each row.
            private set => SetProperty(ref _progressText, value);
        }

        /// <summary>
        /// Gets the name of the machine or location
        /// </summary>
        /// <value>The name.</value>
        public string MachineOrLocationName => _machineOrLocation?.Name;

        #region relay commands

        /// <summary>
        /// Gets the select all command.
        /// </summary>
        public IRelayCommand SelectAllCommand => _selectAllCommand ??= new RelayCommand(SelectAll, CanSelectAll);

        /// <summary>
        /// Gets the select none command.
        /// </summary>
        public IRelayCommand SelectNoneCommand => _selectNoneCommand ??= new RelayCommand(SelectNone, CanSelectNone);

        /// <summary>
        /// Gets the refresh command.
        /// </summary>
        public IRelayCommand RefreshCommand => _refreshCommand ??= new RelayCommand(Refresh);

        /// <summary>
        /// Gets the unload command.
        /// </summary>
        public IRelayCommand UnloadCommand => _unloadCommand ??= new RelayCommand(Unload);

        #endregion

        #region columns

        /// <summary>
        /// Gets the selected columns.
        /// </summary>
        /// <returns>The selected columns.</returns>
        public IEnumerable<StatusColumnViewModel> GetColumnsToDisplay() => _selectedColumns;

        /// <summary>
        /// Sets the selected columns
        /// </summary>
        /// <param name="columns">The columns to select.</param>
        public void SetDisplayedColumns(IEnumerable<StatusColumnViewModel> columns)
        {
            // The list is rebuilt from scratch. Defaults missing from the input come first, in
            // catalog order, then the input columns that match a catalog entry, in input order.
            _selectedColumns.Clear();

            // Start with default columns
            var defaults = new List<StatusColumnViewModel>(AllColumns.Where(s => s.Default));

            // Whether a default counts as already present depends on the equality
            // StatusColumnViewModel defines, because the HashSet uses it. A default that the set
            // finds here is not added in the first pass; it comes back in the second pass with the
            // input's own object.
            var selectedSet = new HashSet<StatusColumnViewModel>(columns);

            foreach (var col in defaults)
                if (!selectedSet.Contains(col))
                    _selectedColumns.Add(col);

            // Add user-selected columns
            foreach (var col in columns)
            {
                // Columns are matched to the catalog by their Column value. Input columns with no
                // catalog entry are dropped.
                var existing = AllColumns.FirstOrDefault(c => c.Column == col.Column);
                if (existing != null)
                {
                    // Regular selection, refresh defaults
                    col.Selected = true;
                    // The caller's objects are marked Selected and stored as they are, with
                    // Default, Localized, HasCaption and CanSort taken from the catalog. Width is
                    // not copied, so a saved width is kept. Example: a saved Volume entry comes
                    // back with Localized set to true.
                    col.Default = existing.Default;
                    col.Localized = existing.Localized;
                    col.HasCaption = existing.HasCaption;
                    col.CanSort = existing.CanSort;
                    _selectedColumns.Add(col);
                }
            }
        }

        /// <summary>
        /// Gets the columns to display in the selection dialog.
        /// </summary>
        public IEnumerable<StatusColumnViewModel> ColumnsForSelectionDialog
        {
            get
            {
                // Every read of this property rebuilds the collection from fresh clones and
                // attaches a handler to each one. A dialog should therefore read it once and then
                // commit against that same set, since CommitColumnSelections works on whatever the
                // collection holds at that moment.
                _columnsForSelectionDialog.Clear();
                // Only non-default columns are listed, so the dialog can never deselect the five
                // default columns.
                foreach (var col in AllColumns.Where(s => !s.Default))
                {
                    var copy = (StatusColumnViewModel) col.Clone();
                    // Contains is given a clone. A column is pre-checked only when
                    // StatusColumnViewModel's equality treats the clone as equal to the entry
                    // already in _selectedColumns.
                    if (_selectedColumns.Contains(copy))
                        copy.Selected = true;
                    _columnsForSelectionDialog.Add(copy);
                    // The handler is removed again in CommitColumnSelections, which is the only
                    // place that detaches it.
                    copy.PropertyChanged += ColForSelectionDialog_PropertyChanged;
                }

                return _columnsForSelectionDialog;
            }
        }

        /// <summary>
        /// Event handler for each column in the selection dialog (used to enable/disable "select all"/"selec none" buttons).
        /// </summary>
        private void ColForSelectionDialog_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change to a dialog column's Selected flag makes both buttons re-query
            // CanSelectAll and CanSelectNone, so each button is enabled only when it would change
            // something.
            if (e.PropertyName == "Selected")
            {
                SelectAllCommand.NotifyCanExecuteChanged();
                SelectNoneCommand.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Commits the user's column selection.
        /// </summary>
        public void CommitColumnSelections()
        {
            // The selection before the dialog is captured first. The add loop below must skip
            // columns that were already shown, and it cannot use _selectedColumns for that because
            // the next loop changes it.
            var originalSelections = new HashSet<StatusColumnViewModel>(_selectedColumns);
            var currentSelections = new HashSet<StatusColumnViewModel>(_columnsForSelectionDialog.Where(s => s.Selected));

            // Unmark columns that weren't selected, unless they're set to default.
            var colsToRemove = new List<StatusColumnViewModel>();
            // A column is kept if it is a default or still checked in the dialog, and kept columns
            // are marked Selected. Unchecked non-default columns are collected and removed after
            // the loop, because removing items from a List during foreach throws
            // InvalidOperationException.
            foreach (var col in _selectedColumns)
                if (!col.Default && !currentSelections.Contains(col))
                    colsToRemove.Add(col);
                else
                    col.Selected = true;
            foreach (var col in colsToRemove)
                _selectedColumns.Remove(col);

            // Add columns that were selected.
            foreach (var col in _columnsForSelectionDialog)
            {
                // Newly checked columns are added as clones at the end of the list. Example: with
                // Volume shown, the user unchecks Volume and checks TickerSpeed; Volume is removed
                // and a TickerSpeed clone is appended after the existing columns.
                if (col.Selected && !originalSelections.Contains(col))
                    _selectedColumns.Add((StatusColumnViewModel) col.Clone());
                // Each dialog column is detached from the handler here, whether or not it was
                // selected.
                col.PropertyChanged -= ColForSelectionDialog_PropertyChanged;
            }

            // Save column settings
            if (_settings != null)
                _settings.ColumnSettings = _selectedColumns;
        }

        #endregion

        /// <summary>
        /// Method that receives a new location or machine to select.
        /// </summary>
        /// <param name="machineOrLocation">The _machine or location.</param>
        public void SetSelectedLocationOrMachine(ILevel machineOrLocation)
        {
            // The new selection is only held as pending. Refresh applies it, rebuilds the machine
            // list and fetches again.
            _selectedMachineOrLocation = machineOrLocation ?? throw new ArgumentNullException(nameof(machineOrLocation));
            Refresh();
        }

        /// <summary>
        /// Finds the machines to fetch status for.
        /// </summary>
        private void GenerateMachineList()
        {
            // Only the list is cleared. The sequence map keeps its old entries, and any machine
            // added again has its number overwritten.
            _machineList.Clear();
            // Numbering starts at 1. AddAllowedMachineToList returns the next free number, so
            // machines the user may not view leave no gaps. Example: machines A, B (not permitted)
            // and C under a location are numbered A=1, C=2.
            var sequenceNumber = 1;

            // Determine machines to fetch status for
            if (_machineOrLocation is Location locationLevel)
                locationLevel.IterateMachines((Machine machine, out bool keepGoing) =>
                {
                    // The running number is threaded through each callback, and keepGoing is
                    // always true so every machine under the location is visited. An ILevel that
                    // is neither a Location nor a Machine leaves the list empty.
                    sequenceNumber = this.AddAllowedMachineToList(this._dataHelper, sequenceNumber, machine);
                    keepGoing = true;
                });
            else if (_machineOrLocation is Machine machineLevel)
                AddAllowedMachineToList(_dataHelper, sequenceNumber, machineLevel);
        }

        private int AddAllowedMachineToList(IDataLookupHelper dataHelper, int sequenceNumber, Machine machine)
        {
            // Administrators bypass the channel permission check. Everyone else must pass
            // PermissionsManager.CanViewChannel for the machine to be listed.
            var hasAdminPrivileges = dataHelper.IsAdministrator;
            var user = dataHelper.User;
            if (hasAdminPrivileges ||
                PermissionsManager.CanViewChannel(
                    user,
                    machine,
                    dataHelper))
            {
                _machineList.Add(machine);
                // The post-increment stores the current number for this machine's UniqueId and
                // then advances the counter, which the method returns for the next machine.
                _machineSequenceMap[machine.UniqueId] = sequenceNumber++;
            }

            // A machine that was skipped returns the number unchanged.
            return sequenceNumber;
        }

        /// <summary>
        /// Asynchonously gets the status data for all selected machines.
        /// </summary>
        private void PopulateStatus()
        {
            // Clear all the data
            _statusRowData.Clear();
            // Clearing the retrieved set along with the rows restarts the progress count at zero
            // for this fetch.
            _machinesRetrieved.Clear();
            // The resource is used as a format string with the retrieved count as {0} and the
            // machine count as {1}. Example: 12 listed machines give string.Format(fmt, 0, 12).
            // FindResource throws if the key cannot be found.
            var default_Progress = (string) Application.Current.FindResource("status-Progress");
            ProgressText = string.Format(default_Progress, 0, _machineList.Count);
            // StatusDataItems is combined as flags. Screenshot data is requested only when the
            // Screenshot column is displayed, so ordinary fetches do not carry images.
            var dataItems = StatusDataItems.Status;
            if (_selectedColumns.Any(x => x.Column == StatusColumn.Screenshot))
                dataItems |= StatusDataItems.Screenshot;

            // The call is not awaited here. Rows arrive later through the StatusReceived and
            // StatusError handlers.
            _statusRetriever.FetchStatusDataAsync(dataItems, _machineList);
        }

        /// <summary>
        /// Event handler for when status data is retrieved.
        /// </summary>
        /// <remarks>Called from a background thread.</remarks>
        private void Retriever_StatusReceived(object sender, PlayerStatusEventArgs e)
        {
            // A reply with no StatusData adds no row and does not advance the progress count.
            // CheckBeginInvokeOnUI runs the action at once when already on the UI thread, and
            // otherwise queues it on the dispatcher. This is needed because the bound
            // ObservableCollection must only change on the UI thread.
            if (e.StatusData != null)
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () => AddStatusRow(e.StatusData));
        }

        /// <summary>
        /// Event handler for status retrieval errors.
        /// </summary>
        /// <remarks>Called from a background thread.</remarks>
        private void Retriever_StatusError(object sender, ZALVATRO.ContentManagerShared.NetworkMonitor.MachineStatusDataRequestErrorEventArgs e)
        {
            // A failed request still produces a row built from the request itself. The failing
            // machine therefore stays visible and counts toward progress like a successful one.
            if (e.MachineStatusRequest != null)
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                    {
                        var status = new MachineStatusData(e.MachineStatusRequest);
                
                        AddStatusRow(status);
                    });
        }

        /// <summary>
        /// Adds the status row.
        /// </summary>
        /// <param name="statusData">The status data.</param>
        private void AddStatusRow(MachineStatusData statusData)
        {
            // The machine is identified by the deployment identifier's UniqueId, which matches the
            // key GenerateMachineList used for the sequence map.
            var id = statusData.StatusRequest.DeploymentIdentifier.UniqueId;

            // When the id is not in the map, TryGetValue leaves sequenceNumber at 0, and the row
            // is still added with that number.
            _machineSequenceMap.TryGetValue(id, out var sequenceNumber);
            var status = new PlayerStatusRowViewModel(statusData, sequenceNumber);
            var default_Progress = (string) Application.Current.FindResource("status-Progress");

            _statusRowData.Add(status);
            // The retrieved set counts each machine once. A second reply for the same machine adds
            // another row but leaves the count unchanged. Example: replies for 3 distinct machines
            // out of 10 give string.Format(fmt, 3, 10).
            _machinesRetrieved.Add(id);
            ProgressText = string.Format(default_Progress, _machinesRetrieved.Count, _machineList.Count);
        }

        #region relay commands

        #region select all

        private bool CanSelectAll()
        {
            // Enabled while at least one dialog column is unchecked.
            return _columnsForSelectionDialog.Any(s => !s.Selected);
        }

        private void SelectAll()
        {
            // Setting each flag raises PropertyChanged per column. Through
            // ColForSelectionDialog_PropertyChanged, both commands re-query their enabled state
            // after every change.
            foreach (var col in _columnsForSelectionDialog)
                col.Selected = true;
        }

        #endregion

        #region select none

        private bool CanSelectNone()
        {
            // Enabled while at least one dialog column is checked. Default columns are not in this
            // collection, so they stay displayed whatever this does.
            return _columnsForSelectionDialog.Any(s => s.Selected);
        }

        private void SelectNone()
        {
            foreach (var col in _columnsForSelectionDialog)
                col.Selected = false;
        }

        #endregion

        #region refresh

        /// <summary>
        /// Refreshes status information.
        /// </summary>
        private void Refresh()
        {
            // If the selected _machine or location from the parent form has changed, refresh the list.
            if (_selectedMachineOrLocation != null && _selectedMachineOrLocation != _machineOrLocation)
            {
                _machineOrLocation = _selectedMachineOrLocation;
                _selectedMachineOrLocation = null;
                GenerateMachineList();
                // The displayed name is re-read because _machineOrLocation changed above.
                OnPropertyChanged(nameof(MachineOrLocationName));
            }

            // Every refresh fetches again, whether or not the machine or location changed.
            PopulateStatus();
        }

        #endregion

        #region unload

        /// <summary>
        /// Releases resources.
        /// </summary>
        private void Unload()
        {
            // The refresh timer is stopped so no tick reaches the disposed retriever.
            _timer.Stop();

            if (_statusRetriever != null)
            {
                // The handlers are detached before the retriever is disposed, so no late reply can
                // call back into this view model. The screenshot view model was given the same
                // retriever, which is disposed here as well.
                _statusRetriever.StatusReceived -= Retriever_StatusReceived;
                _statusRetriever.StatusError -= Retriever_StatusError;
                _statusRetriever.Dispose();
            }

            // Each row gets its own CleanUp call after the retriever is gone.
            foreach (var row in StatusRows)
                row.CleanUp();
        }

        #endregion

        #endregion

        /// <summary>
        /// Saves the refresh interval settings.
        /// </summary>
        private void SaveRefreshIntervalSetting()
        {
            // Stores the interval when timed refresh is on and 0 when it is off. The constructor
            // reads this back the same way. Example: on with 15 saves 15; turning it off saves 0,
            // so the next load starts with the default of 5 minutes and the timer stopped.
            if (_settings != null)
                _settings.StatusRefreshInterval = RefreshOnInterval ? this.RefreshInterval : 0;
        }

        /// <summary>
        /// Cleans up the view model, unsubscribing events and releasing resources.
        /// </summary>
        public override void Cleanup()
        {
            // The base clean-up runs first, then Unload stops the timer, detaches and disposes the
            // retriever, and cleans up the rows.
            base.Cleanup();
            Unload();
        }

        /// <summary>
        /// Toggles the timer.
        /// </summary>
        private void ToggleTimer()
        {
            if (RefreshOnInterval)
            {
                // The interval is read at start time. Changing RefreshInterval while the timer
                // runs goes through RestartTimer instead.
                this._timer.Interval = TimeSpan.FromMinutes(RefreshInterval);
                this._timer.Start();
            }
            else
                this._timer.Stop();
        }

        /// <summary>
        /// Restarts the timer.
        /// </summary>
        private void RestartTimer()
        {
            if (RefreshOnInterval)
            {
                // Stopping before setting the new interval and starting again means the next tick
                // comes a full new interval from now, not from the old schedule.
                this._timer.Stop();
                this._timer.Interval = TimeSpan.FromMinutes(RefreshInterval);
                this._timer.Start();
            }
        }

        /// <summary>
        /// Event handler for the refresh timer.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // A DispatcherTimer tick runs on the UI thread. It fetches again for the current
            // machine list without checking for a pending location change, which only Refresh
            // applies.
            this.PopulateStatus();
        }

        /// <summary>
        /// Shows the file save dialog.
        /// </summary>
        /// <returns>The file name.</returns>
        public string ShowFileSaveDialog()
        {
            // The handler is called synchronously and must set args.Path before it returns. The
            // filter text passed in is the file-type label offered in the save dialog.
            ShowBrowseDialogEventArgs args = new ShowBrowseDialogEventArgs("PNG (*.png)");

            // With no subscriber the event is skipped, and the method returns whatever Path the
            // args object holds after construction.
            this.ShowFileSaveDialogRequested?.Invoke(this, args);

            return args.Path;
        }

        /// <summary>
        /// Raised by ShowFileSaveDialog. The view is expected to handle it by showing a save dialog
        /// and writing the chosen path into the args.
        /// </summary>
        public event EventHandler<ShowBrowseDialogEventArgs> ShowFileSaveDialogRequested;
    }
}
