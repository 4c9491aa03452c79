/*
 * Implements IDisplayControl three ways, each reporting command results through
 * DisplayInfoChanged. DisplayControlTestStub only stores the requested volume, power and input and
 * echoes them back. DisplayControlLegacy shares one static monitor control across all instances,
 * guarded by a static lock and mutex. It reopens that control when the requested type, port or
 * first display ID changes. DisplayControlGeneric owns a per-instance generic monitor control
 * built from a configuration file and serializes commands with a lock. Its constructor starts a
 * background poll that refreshes status every minute until Close or CloseGracefully cancels it.
 */
using ContentManager.DataModel;
using ZalvaTro.MonitorControl;
using ZalvaTro.GenericMonitorControl;
using System;
using ZalvaTro.ContentPlayerShared;
using System.IO;
using System.Linq;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// This is a testing class that is not used in actual production.
    /// </summary>
    public class DisplayControlTestStub : IDisplayControl
    {
        public event EventHandler MonitorOpened;

        public event EventHandler<MachineDisplayInfoEventArgs> DisplayInfoChanged;

        public void AutoAdjust(MonitorRs232Request request)
        {
        }

        public void Close()
        {
        }

        public void CloseGracefully()
        {
        }

        public void HandleGenericRs232Command(MonitorRs232Request request, string setting, string value)
        {
        }

        /// <summary>
        /// Each setter ignores requests that are not RS-232, stores the new value, then raises a
        /// snapshot carrying all three stored values. Values never set come through as their
        /// defaults: 0, false and null.
        /// </summary>
        public void SetMonitorVideoInput(MonitorRs232Request request, MonitorVideoInput input)
        {
            if (!request.IsRs232DisplayType) return;

            VideoInput = input.ToString();
            SendDisplayInfoChanged(request);
        }

        public void SetPower(MonitorRs232Request request, bool powerOn)
        {
            if (!request.IsRs232DisplayType) return;

            PowerStatus = powerOn;
            SendDisplayInfoChanged(request);
        }

        public void SetVolume(MonitorRs232Request request, int volumeLevel)
        {
            if (!request.IsRs232DisplayType) return;

            VolumeLevel = volumeLevel;
            SendDisplayInfoChanged(request);
        }

        /// <summary>
        /// The snapshot always reports a connected display. It takes the display ID from the first
        /// requested ID, or 0 when the list is empty.
        /// </summary>
        private void SendDisplayInfoChanged(MonitorRs232Request request)
        {
            MachineDisplayInfoEventArgs e = new MachineDisplayInfoEventArgs
            {
                IsDisplayConnected = true,
                VolumeLevel = VolumeLevel,
                IsDisplayPoweredOn = PowerStatus,
                MonitorVideoInput = VideoInput,
            };

            e.DisplayType = request.DisplayType;
            e.DisplayPort = request.DisplayPort;
            e.DisplayId = request.DisplayIds.FirstOrDefault();

            OnDisplayInfoChanged(e);
        }

        /// <summary>
        /// Re-emits the stored values without changing any of them.
        /// </summary>
        public void UpdateDisplayInfo(MonitorRs232Request request)
        {
            if (!request.IsRs232DisplayType) return;

            SendDisplayInfoChanged(request);
        }

        private void OnDisplayInfoChanged(MachineDisplayInfoEventArgs e)
        {
            DisplayInfoChanged?.Invoke(this, e);
        }

        private void OnMonitorOpened(EventArgs e)
        {
            MonitorOpened?.Invoke(this, e);
        }

        private int VolumeLevel
        {
            get;
            set;
        }

        private bool PowerStatus
        {
            get;
            set;
        }

        private string VideoInput
        {
            get;
            set;
        }
    }


    /// <summary>
    /// Keeps a single shared monitor control open across instances and reopens it
    /// when the display type, port or ID changes.
    /// </summary>
    public class DisplayControlLegacy : IDisplayControl
    {
        public event EventHandler MonitorOpened;

        public event EventHandler<MachineDisplayInfoEventArgs> DisplayInfoChanged;

        /// <summary>
        /// Both events use the shared static monitor control as sender, not this instance, so the
        /// sender is null once Close has cleared it.
        /// </summary>
        private void OnMonitorOpened(EventArgs e)
        {
            MonitorOpened?.Invoke(_monitorControl, e);
        }

        private void OnDisplayInfoChanged(MachineDisplayInfoEventArgs e)
        {
            DisplayInfoChanged?.Invoke(_monitorControl, e);
        }

        /// <summary>
        /// These statics are shared by every DisplayControlLegacy instance: one monitor connection
        /// per process. They also hold the type, port and ID it was opened with, which
        /// OpenMonitorControl compares against each request.
        /// </summary>
        private static ZalvaTro.MonitorControl.MonitorControl _monitorControl = null;
        private static MachineDisplayType _displayType = MachineDisplayType.NonRs232;
        private static string _displayPort = string.Empty;
        private static uint _displayId = 0;
        private static readonly object _lock = new object();
        /// <summary>
        /// The mutex is created without a name, so it only coordinates threads within this process.
        /// </summary>
        private static readonly Mutex _xLock = new Mutex();

        /// <summary>
        /// Returns the shared monitor control for the request, opening or reopening it as needed.
        /// It sets created to true only when a new control was opened, so callers attach the
        /// display identity to their event just then. It returns null when the request has a port
        /// but a non-RS-232 type, or when nothing is open and the request lacks a type or port.
        /// </summary>
        private ZalvaTro.MonitorControl.MonitorControl OpenMonitorControl(MonitorRs232Request request, out bool created)
        {
            created = false;
            MachineDisplayType displayType = request.DisplayType;
            string displayPort = request.DisplayPort;
            // Only the first requested ID identifies the display; an empty ID list gives 0.
            uint displayId = request.DisplayIds.FirstOrDefault();
            // The monitor lock is taken before the mutex, as every caller does, and most callers
            // already hold _lock. The lock is re-entrant on the same thread, so taking it again
            // here does not deadlock.
            lock (_lock)
            {
                using (new MutexLock(_xLock))
                {
                    // If a monitor control already exists and no RS-232 port is specified, return the 
                    // existing monitor control. This also protects us from GetMachineInfo messages that
                    // may come in before a display is concretely set on this DisplayControl instance.
                    if (_monitorControl != null && string.IsNullOrEmpty(displayPort))
                    {
                        return _monitorControl;
                    }

                    // Before checking if we need to recreate our monitor control, ensure that we 
                    // have a display type and display port.  We should do this since we don't want to
                    // close an existing monitor control and receive a monitor control that doesn't end
                    // up getting used.
                    if (displayType == MachineDisplayType.NonRs232 ||
                        string.IsNullOrEmpty(displayPort))
                    {
                        return null;
                    }

                    // Example: the control is open on COM1 with ID 1 and a request arrives for
                    // COM1 with ID 2. The old control is closed, a new one is opened and created
                    // becomes true. A repeat request for COM1 with ID 2 then returns it unchanged
                    // with created false.
                    if (_monitorControl == null ||
                        _displayType != displayType ||
                        _displayPort != displayPort ||
                        _displayId != displayId)
                    {
                        if (_monitorControl != null)
                        {
                            _monitorControl.closeMonitor();
                        }

                        Logging.Logger.Info($"Opening {displayType} on port {displayPort} with ID {displayId}...");
                        // The callback handed to OpenMonitor is the only path that raises
                        // MonitorOpened.
                        _monitorControl = MonitorInterface.OpenMonitor(displayPort,
                                                                       displayType,
                                                                       (int)displayId,
                                                                       ContentManager.Util.Paths.LocalContentPlayerServiceLogPath,
                                                                       MonitorInterface_ProcessCallback);
                        _displayType = displayType;
                        _displayPort = displayPort;
                        _displayId = displayId;
                        created = true;
                    }

                    return _monitorControl;
                }
            }
        }

        /// <summary>
        /// Sets the volume of the display
        /// </summary>
        /// <param name="request"></param>
        /// <param name="volumeLevel"></param>
        public void SetVolume(MonitorRs232Request request, int volumeLevel)
        {
            // Holding _lock across open, check and set keeps another command or Close from
            // swapping the shared control midway.
            lock (_lock)
            {
                bool created;
                var monitorControl = OpenMonitorControl(request, out created);
                if (monitorControl == null)
                    return;

                if (monitorControl.connected)
                {
                    monitorControl.volumePercent = volumeLevel;
                    MachineDisplayInfoEventArgs e = new MachineDisplayInfoEventArgs
                    {
                        IsDisplayConnected = true,
                        VolumeLevel = volumeLevel
                    };

                    // Type, port and ID go into the event only when this call opened the control,
                    // so subscribers see the identity once per open or reopen.
                    if (created)
                    {
                        e.DisplayType = request.DisplayType;
                        e.DisplayPort = request.DisplayPort;
                        e.DisplayId = request.DisplayIds.FirstOrDefault();
                    }

                    OnDisplayInfoChanged(e);
                }
                else
                {
                    // Close releases the shared control for every instance and raises a
                    // disconnected event. The next command will try to open it again.
                    Close();
                }
            }
        }

        public void HandleGenericRs232Command(MonitorRs232Request request, string setting, string value)
        {
        }

        /// <summary>
        /// Sets the power on or off
        /// </summary>
        /// <param name="request"></param>
        /// <param name="powerOn"></param>
        public void SetPower(MonitorRs232Request request, bool powerOn)
        {
            lock (_lock)
            {
                bool created;
                var monitorControl = OpenMonitorControl(request, out created);
                if (monitorControl == null)
                    return;

                // Power-on is sent even when the display is not reported connected. Only a
                // power-off request for a disconnected display leads to Close.
                if (monitorControl.connected ||
                    powerOn)
                {
                    monitorControl.power = powerOn;
                    MachineDisplayInfoEventArgs e = new MachineDisplayInfoEventArgs
                    {
                        IsDisplayConnected = true,
                        IsDisplayPoweredOn = powerOn
                    };

                    if (created)
                    {
                        e.DisplayType = request.DisplayType;
                        e.DisplayPort = request.DisplayPort;
                        e.DisplayId = request.DisplayIds.FirstOrDefault();
                    }

                    OnDisplayInfoChanged(e);
                }
                else
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Sets the video input of the display
        /// </summary>
        /// <param name="request"></param>
        /// <param name="input"></param>
        public void SetMonitorVideoInput(MonitorRs232Request request, MonitorVideoInput input)
        {
            lock (_lock)
            {
                bool created;
                var monitorControl = OpenMonitorControl(request, out created);
                if (monitorControl == null)
                    return;

                if (monitorControl.connected)
                {
                    // An input the display doesn't offer is skipped without raising any event, and
                    // the control stays open.
                    if (monitorControl.isInputAvailable(input))
                    {
                        monitorControl.monitorInput = input;
                        var e = new MachineDisplayInfoEventArgs
                        {
                            IsDisplayConnected = true,
                            MonitorVideoInput = MonitorVideoInputInfo.NameFromInput(input)
                        };

                        if (created)
                        {
                            e.DisplayType = request.DisplayType;
                            e.DisplayPort = request.DisplayPort;
                            e.DisplayId = request.DisplayIds.FirstOrDefault();
                        }

                        OnDisplayInfoChanged(e);
                    }
                }
                else
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Auto adjust the display - just like you would manually on the display
        /// </summary>
        /// <param name="request"></param>
        public void AutoAdjust(MonitorRs232Request request)
        {
            lock (_lock)
            {
                bool created;
                var monitorControl = OpenMonitorControl(request, out created);
                if (monitorControl == null)
                    return;

                if (monitorControl.connected)
                {
                    // No event is raised after auto-adjust, whether or not the display acted on
                    // it.
                    monitorControl.autoSetupMonitor();
                }
                else
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Release the handle to the monitor control immediately
        /// to close the serial port.
        /// </summary>
        public void CloseGracefully()
        {
            Close();
        }

        /// <summary>
        /// The control is closed and cleared under _lock. The disconnected event is raised after
        /// the lock is released, and it fires even when nothing was open.
        /// </summary>
        public void Close()
        {
            lock (_lock)
            {
                if (_monitorControl != null)
                {
                    _monitorControl.closeMonitor();
                    _monitorControl = null;
                }
            }

            OnDisplayInfoChanged(new MachineDisplayInfoEventArgs
            {
                IsDisplayConnected = false
            });
        }

        private void MonitorInterface_ProcessCallback()
        {
            OnMonitorOpened(EventArgs.Empty);
        }

        /// <summary>
        /// A non-RS-232 type raises nothing. Otherwise exactly one event is raised, marked
        /// connected only when a control was obtained and reports connected. Only then does it
        /// carry power, serial number, input name and volume read back from the display.
        /// </summary>
        public void UpdateDisplayInfo(MonitorRs232Request request)
        {
            if (request.DisplayType != MachineDisplayType.NonRs232)
            {
                bool bConnected = false;
                var e = new MachineDisplayInfoEventArgs();

                if (!string.IsNullOrEmpty(request.DisplayPort))
                {
                    bool created;
                    var monitorControl = OpenMonitorControl(request, out created);
                    if (monitorControl != null)
                    {
                        if (monitorControl.connected)
                        {
                            bConnected = true;
                            e.IsDisplayPoweredOn = monitorControl.power;
                            e.MonitorSerialNumber = monitorControl.serialNumber;
                            e.MonitorVideoInput = MonitorVideoInputInfo.NameFromInput(monitorControl.monitorInput);
                            e.VolumeLevel = monitorControl.volumePercent;
                        }
                    }
                }

                e.IsDisplayConnected = bConnected;
                OnDisplayInfoChanged(e);
            }
        }
    }

    /// <summary>
    /// Controls displays through a configurable generic monitor control and polls
    /// the display status once a minute.
    /// </summary>
    public class DisplayControlGeneric : IDisplayControl
    {
        public event EventHandler MonitorOpened;

        public event EventHandler<MachineDisplayInfoEventArgs> DisplayInfoChanged;

        /// <summary>
        /// Replaced whenever the requested port, display ID list or configuration file differs from
        /// the one it was built with. Null when no valid configuration has been applied or after a
        /// close.
        /// </summary>
        private IGenericMonitorControl _configurableMonitorControl;
        private bool _hasValidSettings = true;
        private readonly CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();
        private readonly object _processCommandLock = new object();

        private void OnMonitorOpened()
        {
            MonitorOpened?.Invoke(this, EventArgs.Empty);
        }

        private void OnDisplayInfoChanged(MachineDisplayInfoEventArgs e)
        {
            DisplayInfoChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Returns the current control, first rebuilding it when the request is complete (IDs, port
        /// and configuration file name present) and differs from it. An incomplete request only
        /// logs a warning and returns whatever control already exists, possibly null. If
        /// initialization fails, the new control is disposed and null is returned.
        /// </summary>
        private IGenericMonitorControl OpenCustomizableMonitorControl(MonitorRs232Request request)
        {
            if (!request.DisplayIds.Any())
            {
                Logging.Logger.Warn("Controller settings won't change: A comma-separated list must be specified for Display IDs, even if the display doesn't support display ID.");
            }
            else if (string.IsNullOrEmpty(request.DisplayPort))
            {
                Logging.Logger.Warn("Controller settings won't change: A value for port must be specified.");
            }
            else if (string.IsNullOrEmpty(request.ConfigurationFileName))
            {
                Logging.Logger.Warn("Controller settings won't change: Current deployment has no RS-232 configuration file - unable to continue.");
            }
            else
            {
                var sameDisplayIds = false;
                var samePort = false;
                var sameConfig = false;

                if (this._configurableMonitorControl is not null)
                {
                    // IDs must match in the same order: [1,2] compared with [2,1] counts as
                    // changed and forces a rebuild.
                    sameDisplayIds = request.DisplayIds.ToList().SequenceEqual(this._configurableMonitorControl.DisplayIDs);
                    samePort = request.DisplayPort == this._configurableMonitorControl.SerialPortName;
                    // Only the file name is compared with the request, since the control stores
                    // the full path built below.
                    sameConfig = request.ConfigurationFileName == Path.GetFileName(this._configurableMonitorControl.ConfigFilePath);
                }

                if ((this._configurableMonitorControl is null && this._hasValidSettings) ||
                    !sameDisplayIds ||
                    !samePort ||
                    !sameConfig)
                {
                    this._hasValidSettings = true;
                    var displayPort = request.DisplayPort;
                    var displayIds = request.DisplayIds.ToList();
                    // CloseInternal takes _processCommandLock again while callers already hold it;
                    // .NET Monitor locks are re-entrant on the same thread, so this does not
                    // block.
                    this.CloseInternal();

                    // Any non-blank UseTestMonitorControl app setting switches to the test
                    // implementation.
                    var useTestMonitorControl = !string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["UseTestMonitorControl"]);
                    this._configurableMonitorControl = !useTestMonitorControl ? (IGenericMonitorControl)new GenericMonitorControl() : new TestGenericMonitorControl();

                    Logging.Logger.Debug($"createNewMonitorControl type={this._configurableMonitorControl.GetType().Name} isTesting={useTestMonitorControl}");

                    // The configuration file is looked up in the local content folder under the
                    // name the deployment supplied.
                    var path = Path.Combine(ContentManager.Util.Paths.LocalContentPath(), request.ConfigurationFileName);
                    if (!this._configurableMonitorControl.Initialize(displayIds, displayPort, path))
                    {
                        Logging.Logger.Error("createNewMonitorControl unable to create monitor control.");
                        this.CloseInternal();
                        this._hasValidSettings = false;
                    }
                }
            }

            return this._configurableMonitorControl;
        }

        /// <summary>
        /// Loops until the token is cancelled, refreshing status about once a minute while a
        /// control exists. Cancelling during the delay ends the task as cancelled.
        /// </summary>
        private async Task PollDisplayForStatus()
        {
            while (!this._cancelTokenSource.Token.IsCancellationRequested)
            {
                if (this._configurableMonitorControl is not null)
                {
                    // Holding _processCommandLock keeps a status poll from interleaving with a
                    // command sent to the same control.
                    lock (this._processCommandLock)
                    {
                        UpdateDisplayInfo(this._configurableMonitorControl);
                    }
                }

                await Task.Delay(TimeSpan.FromMinutes(1), this._cancelTokenSource.Token);
            }
        }

        /// <summary>
        /// Base event for every command: identity from the request, and disconnected until a
        /// command succeeds.
        /// </summary>
        private MachineDisplayInfoEventArgs CreateMachineDisplayInfoEventArgs(MonitorRs232Request request)
        {
            return new MachineDisplayInfoEventArgs
            {
                DisplayType = request.DisplayType,
                DisplayPort = request.DisplayPort,
                DisplayIds = request.DisplayIds,
                IsDisplayConnected = false
            };
        }

        /// <summary>
        /// All setters follow one shape. When SetSettingValueForDisplays returns false, the event
        /// is still raised, marked disconnected, so subscribers learn the command failed. No event
        /// is raised when no control could be obtained.
        /// </summary>
        public void SetVolume(MonitorRs232Request request, int volumeLevel)
        {
            lock (this._processCommandLock)
            {
                var monitorControl = OpenCustomizableMonitorControl(request);
                var e = CreateMachineDisplayInfoEventArgs(request);
                if (monitorControl is not null)
                {
                    if (monitorControl.SetSettingValueForDisplays("volume", volumeLevel.ToString()))
                    {
                        e.IsDisplayConnected = true;
                        e.VolumeLevel = volumeLevel;
                    }

                    OnDisplayInfoChanged(e);
                }
            }
        }

        public void HandleGenericRs232Command(MonitorRs232Request request, string setting, string value)
        {
            lock (this._processCommandLock)
            {
                var monitorControl = OpenCustomizableMonitorControl(request);
                var e = CreateMachineDisplayInfoEventArgs(request);
                if (monitorControl is not null)
                {
                    if (monitorControl.SetSettingValueForDisplays(setting, value))
                    {
                        e.IsDisplayConnected = true;
                    }

                    OnDisplayInfoChanged(e);
                }
            }
        }

        public void SetPower(MonitorRs232Request request, bool powerOn)
        {
            lock (this._processCommandLock)
            {
                var monitorControl = OpenCustomizableMonitorControl(request);
                var e = CreateMachineDisplayInfoEventArgs(request);
                if (monitorControl is not null)
                {
                    // Power is sent as the strings ON or OFF, the same values UpdateDisplayInfo
                    // checks when reading status back.
                    if (monitorControl.SetSettingValueForDisplays("power", powerOn ? "ON" : "OFF"))
                    {
                        e.IsDisplayConnected = true;
                        e.IsDisplayPoweredOn = powerOn;
                    }

                    OnDisplayInfoChanged(e);
                }
            }
        }

        public void SetMonitorVideoInput(MonitorRs232Request request, MonitorVideoInput input)
        {
            lock (this._processCommandLock)
            {
                var monitorControl = OpenCustomizableMonitorControl(request);
                var e = CreateMachineDisplayInfoEventArgs(request);
                if (monitorControl is not null)
                {
                    // The enum member's name is what gets sent to the display. The event instead
                    // carries the name produced by MonitorVideoInputInfo.NameFromInput.
                    var settingValue = Enum.GetName(typeof(MonitorVideoInput), input)!;

                    if (monitorControl.SetSettingValueForDisplays("input", settingValue))
                    {
                        e.IsDisplayConnected = true;
                        e.MonitorVideoInput = MonitorVideoInputInfo.NameFromInput(input);
                    }

                    OnDisplayInfoChanged(e);
                }
            }
        }

        public void AutoAdjust(MonitorRs232Request request)
        {
            lock (this._processCommandLock)
            {
                var monitorControl = OpenCustomizableMonitorControl(request);
                var e = CreateMachineDisplayInfoEventArgs(request);
                if (monitorControl is not null)
                {
                    // Auto-adjust is sent as a setting whose value is an empty string.
                    if (monitorControl.SetSettingValueForDisplays("autoAdjust", string.Empty))
                    {
                        e.IsDisplayConnected = true;
                    }

                    OnDisplayInfoChanged(e);
                }
            }
        }

        /// <summary>
        /// Disposes the control under the command lock, so it can't be disposed while a command or
        /// poll holds the lock. Polling keeps running and rebuilds nothing on its own.
        /// </summary>
        private void CloseInternal()
        {
            lock (this._processCommandLock)
            {
                var control = this._configurableMonitorControl;
                this._configurableMonitorControl = null;

                if (control is not null)
                {
                    control.Dispose();
                }
            }
        }

        /// <summary>
        /// Cancels polling and disposes the control without acquiring _processCommandLock, so
        /// unlike CloseGracefully it does not wait for a command or poll in progress.
        /// </summary>
        public void Close()
        {
            // The token source is never recreated, so polling stays stopped for the rest of this
            // instance's life.
            this._cancelTokenSource?.Cancel();
            var control = this._configurableMonitorControl;
            this._configurableMonitorControl = null;

            if (control is not null)
            {
                control.Dispose();
            }
        }

        public void CloseGracefully()
        {
            this._cancelTokenSource?.Cancel();
            this.CloseInternal();
        }

        /// <summary>
        /// Builds a status snapshot by querying power, input, volume and, for a single display, the
        /// serial number. The display counts as connected only if the power query answers ON or
        /// OFF, in any letter case. Example: "on" gives connected and powered on, "OFF" gives
        /// connected and off, and null or "x" gives disconnected and off.
        /// </summary>
        private void UpdateDisplayInfo(IGenericMonitorControl monitorControl)
        {
            var isConnected = true;
            // The display type is fixed in this snapshot rather than taken from a request.
            var e = new MachineDisplayInfoEventArgs
            {
                DisplayId = monitorControl.DisplayIDs.FirstOrDefault(),
                DisplayIds = monitorControl.DisplayIDs,
                DisplayPort = monitorControl.SerialPortName,
                DisplayType = MachineDisplayType.Samsung,
                IsDisplayPoweredOn = true,
                MonitorSerialNumber = "UNKNOWN",
                MonitorVideoInput = "EMPTY"
            };

            var powerStatus = monitorControl.GetCurrentSettingValue("power");
            if (powerStatus is null || (powerStatus.ToUpper() != "ON" && powerStatus.ToUpper() != "OFF"))
            {
                isConnected = false;
            }

            if (powerStatus is null || powerStatus.ToUpper() != "ON")
            {
                e.IsDisplayPoweredOn = false;
            }

            // Every '0' character is removed from the input reading, so "A01" becomes "A1" and "0"
            // becomes empty and is ignored.
            var input = monitorControl.GetCurrentSettingValue("input")?.Replace("0", string.Empty);
            if (!string.IsNullOrEmpty(input))
            {
                if (e.MonitorVideoInput == "EMPTY")
                {
                    e.MonitorVideoInput = input;
                }
                else if (e.MonitorVideoInput != input)
                {
                    e.MonitorVideoInput = "UNKNOWN";
                }
            }

            // A missing or non-numeric volume leaves VolumeLevel at its default.
            if (int.TryParse(monitorControl.GetCurrentSettingValue("volume"), out var volume))
            {
                e.VolumeLevel = volume;
            }

            // The serial number is only queried when exactly one display ID is configured, passing
            // a debug log level. Otherwise it stays "UNKNOWN".
            if (monitorControl.DisplayIDs.Count == 1)
            {
                var serialNumber = monitorControl.GetCurrentSettingValue("serialNumber", ZalvaTro.Base.LogLevel.Debug);
                if (!string.IsNullOrEmpty(serialNumber))
                {
                    e.MonitorSerialNumber = serialNumber;
                }
            }

            e.IsDisplayConnected = isConnected;
            this.OnDisplayInfoChanged(e);
        }

        /// <summary>
        /// Ignored for non-RS-232 types or an empty port. It may build the control first, and
        /// raises nothing when that fails.
        /// </summary>
        public void UpdateDisplayInfo(MonitorRs232Request request)
        {
            if (request.DisplayType != MachineDisplayType.NonRs232 && !string.IsNullOrEmpty(request.DisplayPort))
            {
                lock (this._processCommandLock)
                {
                    var monitorControl = OpenCustomizableMonitorControl(request);
                    if (monitorControl is not null)
                    {
                        UpdateDisplayInfo(monitorControl);
                    }
                }
            }
        }

        /// <summary>
        /// The first poll runs at once, but it does nothing until a command or refresh has built a
        /// control.
        /// </summary>
        public DisplayControlGeneric()
        {
#pragma warning disable CS4014
            Task.Run(async () => await this.PollDisplayForStatus());
#pragma warning restore CS4014
        }

    }
}
