/*
 * Drives one RS-232 monitor through a single MonitorControl held in static fields, so every
 * instance of this class shares the same open connection and the port, type and ID it was opened
 * with. Each command method takes _lock and asks OpenMonitorControl for the connection, which
 * reuses, reopens or refuses it. The command is applied only if the monitor reports itself
 * connected; otherwise the connection is closed. Results go out through DisplayInfoChanged, and
 * display type, port and ID are added to that event only on the call that opened a new connection.
 * Close clears the shared connection and reports the display as disconnected.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;
using System;
using System.Threading;

namespace ContentPlayerService
{
    /// <summary>
    /// Display control that gets info from a single MonitorControl instance.
    /// </summary>
    public class DisplayControlLegacy : IDisplayControl
    {
        /// <summary>
        /// Shared by all instances; null means no connection is open, and Close puts it back to
        /// null.
        /// </summary>
        static private ZalvaTro.MonitorControl.MonitorControl _monitorControl = null;
        /// <summary>
        /// These three record what the current _monitorControl was opened with and are compared
        /// against each request to decide whether to reopen; Close leaves them as they were.
        /// </summary>
        static private MachineDisplayType _displayType = MachineDisplayType.NonRs232;
        static private string _displayPort = string.Empty;
        static private uint _displayId = 0;

        /// <summary>
        /// Guards the static connection fields and serializes commands to the one physical monitor.
        /// </summary>
        static private readonly object _lock = new object();
        /// <summary>
        /// Taken inside _lock in OpenMonitorControl, so every caller takes the two in the same
        /// order. Most callers already hold _lock when they arrive there, and Monitor locks are
        /// re-entrant on the same thread, so the nested lock does not deadlock.
        /// </summary>
        static private readonly Mutex _xLock = new Mutex();

        /// <summary>
        /// Returns the shared connection or null, and sets created only when this call opened a new
        /// one. Example: with COM3 and ID 1 open, a request with an empty port reuses it whatever
        /// its type, and created stays false. A request for COM3 with ID 2 closes it and opens a
        /// new one, with created true. A request with an empty port while nothing is open returns
        /// null.
        /// </summary>
        private ZalvaTro.MonitorControl.MonitorControl OpenMonitorControl(MonitorRs232Request request, out bool created)
        {
            created = false;
            // Request values are read before any lock is taken; DisplayIds must hold at least one
            // entry or the indexing below throws.
            MachineDisplayType displayType = request.DisplayType;
            string displayPort = request.DisplayPort;

            // Note: We only support a single ID with this legacy code.  Just use the first one if there are multiple.
            uint displayId = request.DisplayIds[0];

            lock (_lock)
            {
                using (new ZalvaTro.MonitorControl.MutexLock(_xLock))
                {
                    // Use any existing object, as long as no new port was requested.  (Monitor is locked to one port at a time, and one serial port can be shared across displays.)
                    if ((null != _monitorControl) && string.IsNullOrEmpty(displayPort))
                    {
                        // This check runs before the NonRs232 check, so an empty port reuses the
                        // open connection even for a NonRs232 request.
                        return _monitorControl;
                    }

                    // If this fails there's nothing else left for us to do.
                    if (MachineDisplayType.NonRs232 == displayType || string.IsNullOrEmpty(displayPort))
                    {
                        // Nothing is open and nothing can be opened; every caller treats null as a
                        // no-op.
                        return null;
                    }

                    if
                    (
                        null == _monitorControl ||
                        _displayType != displayType ||
                        _displayPort != displayPort ||
                        _displayId != displayId
                    )
                    {
                        if (null != _monitorControl)
                        {
                            // Releases the old handle before opening the next, which may be on the
                            // same port.
                            _monitorControl.closeMonitor();
                        }

                        Logger.Info(string.Format("Opening {0} on port {1} with ID {2}...", displayType, displayPort, displayId));
                        // MonitorInterface_ProcessCallback is handed to the library here, and that
                        // is the only route by which MonitorOpened gets raised.
                        _monitorControl = ZalvaTro.MonitorControl.MonitorInterface.OpenMonitor(displayPort, displayType, (int)displayId, Paths.LocalContentPlayerServiceLogPath, new Action(MonitorInterface_ProcessCallback));
                        // Remembered so the next request with matching settings reuses this
                        // connection instead of reopening.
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
        /// Sets the volume percent on a connected monitor and reports it; a disconnected monitor is
        /// closed instead, which reports IsDisplayConnected = false.
        /// </summary>
        public void SetVolume(MonitorRs232Request request, int volumeLevel)
        {
            lock (_lock)
            {
                bool created;
                ZalvaTro.MonitorControl.MonitorControl monitorControl = OpenMonitorControl(request, out created);
                if (null == monitorControl)
                {
                    return;
                }

                if (monitorControl.connected)
                {
                    monitorControl.volumePercent = volumeLevel;

                    MachineDisplayInfoEventArgs infoChanged = new MachineDisplayInfoEventArgs()
                    {
                        IsDisplayConnected = true,
                        VolumeLevel = volumeLevel,
                    };
                    // Identity fields are filled only when this call opened the connection, so
                    // listeners learn the new type, port and ID once.
                    if (created)
                    {
                        infoChanged.DisplayType = request.DisplayType;
                        infoChanged.DisplayPort = request.DisplayPort;
                        infoChanged.DisplayId = request.DisplayIds[0];
                    }
                    OnDisplayInfoChanged(infoChanged);
                }
                else
                {
                    // Close takes _lock again on the same thread, which Monitor allows.
                    Close();
                }
            }
        }

        public void HandleGenericRs232Command(MonitorRs232Request request, string setting, string value)
        {
            // Not implemented in DisplayControlLegacy
        }

        public void SetPower(MonitorRs232Request request, bool powerOn)
        {
            lock (_lock)
            {
                bool created;
                ZalvaTro.MonitorControl.MonitorControl monitorControl = OpenMonitorControl(request, out created);
                if (null == monitorControl)
                {
                    return;
                }

                // Power-on is attempted even when connected is false, and the event then still
                // reports IsDisplayConnected = true; only a power-off to a disconnected monitor
                // falls through to Close.
                if (monitorControl.connected || powerOn)
                {
                    monitorControl.power = powerOn;

                    MachineDisplayInfoEventArgs infoChanged = new MachineDisplayInfoEventArgs()
                    {
                        IsDisplayConnected = true,
                        IsDisplayPoweredOn = powerOn,
                    };
                    if (created)
                    {
                        infoChanged.DisplayType = request.DisplayType;
                        infoChanged.DisplayPort = request.DisplayPort;
                        infoChanged.DisplayId = request.DisplayIds[0];
                    }
                    OnDisplayInfoChanged(infoChanged);
                }
                else
                {
                    Close();
                }
            }
        }

        public void SetMonitorVideoInput(MonitorRs232Request request, MonitorVideoInput input)
        {
            lock (_lock)
            {
                bool created;
                ZalvaTro.MonitorControl.MonitorControl monitorControl = OpenMonitorControl(request, out created);
                if (null == monitorControl)
                {
                    return;
                }

                if (monitorControl.connected)
                {
                    // An input the monitor does not offer is ignored: no change, no event and no
                    // Close.
                    if (monitorControl.isInputAvailable(input))
                    {
                        monitorControl.monitorInput = input;

                        MachineDisplayInfoEventArgs infoChanged = new MachineDisplayInfoEventArgs()
                        {
                            IsDisplayConnected = true,
                            MonitorVideoInput = MonitorVideoInputInfo.NameFromInput(input),
                        };
                        if (created)
                        {
                            infoChanged.DisplayType = request.DisplayType;
                            infoChanged.DisplayPort = request.DisplayPort;
                            infoChanged.DisplayId = request.DisplayIds[0];
                        }
                        OnDisplayInfoChanged(infoChanged);
                    }
                }
                else
                {
                    Close();
                }
            }
        }

        public void AutoAdjust(MonitorRs232Request request)
        {
            lock (_lock)
            {
                bool created;
                ZalvaTro.MonitorControl.MonitorControl monitorControl = OpenMonitorControl(request, out created);
                if (null == monitorControl)
                {
                    return;
                }

                if (monitorControl.connected)
                {
                    // Runs the monitor's own auto setup and raises no DisplayInfoChanged either
                    // way.
                    monitorControl.autoSetupMonitor();
                }
                else
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Identical to Close; there is no extra wind-down step.
        /// </summary>
        public void CloseGracefully()
        {
            Close();
        }

        public void Close()
        {
            lock (_lock)
            {
                if (null != _monitorControl)
                {
                    _monitorControl.closeMonitor();
                    _monitorControl = null;
                }
            }

            // Raised after _lock is released, on every call, even when nothing was open; the
            // sender is the now-null _monitorControl.
            OnDisplayInfoChanged(new MachineDisplayInfoEventArgs()
            {
                IsDisplayConnected = false,
            });
        }

        public event EventHandler MonitorOpened;
        private void OnMonitorOpened(EventArgs e)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            EventHandler tmp = MonitorOpened;
            if (null != tmp)
            {
                // The sender is the shared monitor control, not this object, and may be null.
                tmp(_monitorControl, e);
            }
        }

        public event EventHandler<MachineDisplayInfoEventArgs> DisplayInfoChanged;
        private void OnDisplayInfoChanged(MachineDisplayInfoEventArgs e)
        {
            EventHandler<MachineDisplayInfoEventArgs> tmp = DisplayInfoChanged;
            if (null != tmp)
            {
                tmp(_monitorControl, e);
            }
        }

        /// <summary>
        /// Called by the monitor library through the delegate given to OpenMonitor; it only
        /// forwards to MonitorOpened.
        /// </summary>
        private void MonitorInterface_ProcessCallback()
        {
            OnMonitorOpened(EventArgs.Empty);
        }

        /// <summary>
        /// Reads power, serial number, input and volume from the monitor and reports them; a
        /// NonRs232 request raises no event at all.
        /// </summary>
        public void UpdateDisplayInfo(MonitorRs232Request request)
        {
            if (MachineDisplayType.NonRs232 != request.DisplayType)
            {
                bool connected = false;
                MachineDisplayInfoEventArgs infoChanged = new MachineDisplayInfoEventArgs();
                // An empty port skips the lookup entirely, so it reports disconnected even while a
                // connection is open, whereas the setters would reuse that connection.
                if (!string.IsNullOrEmpty(request.DisplayPort))
                {
                    bool created;
                    ZalvaTro.MonitorControl.MonitorControl monitorControl = OpenMonitorControl(request, out created);
                    // Unlike the setters, a disconnected monitor is not closed here; only the
                    // event reports the state.
                    connected = (null != monitorControl && monitorControl.connected);
                    if (connected)
                    {
                        infoChanged.IsDisplayPoweredOn = monitorControl.power;
                        infoChanged.MonitorSerialNumber = monitorControl.serialNumber;
                        infoChanged.MonitorVideoInput = MonitorVideoInputInfo.NameFromInput(monitorControl.monitorInput);
                        infoChanged.VolumeLevel = monitorControl.volumePercent;
                    }
                }
                infoChanged.IsDisplayConnected = connected;
                OnDisplayInfoChanged(infoChanged);
            }
        }
    }
}
