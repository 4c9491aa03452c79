/*
 * Drives one or more displays over a serial link through a GenericMonitorControl. Each public
 * command reuses the controller, or rebuilds it when the request's display IDs, port or
 * configuration file name differ, then sends a named setting and raises DisplayInfoChanged with
 * the connection state and the value just set. A loop started by the constructor queries power,
 * input, volume and, for a single display, the serial number every 60 seconds, and reports them
 * through the same event. The controller sits in a static field, so every instance shares it.
 * Close and CloseGracefully cancel the loop and dispose the controller.
 */
using ContentManager.DataModel;
using ZalvaTro.GenericMonitorControl;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ContentPlayerService
{
	public class DisplayControlGeneric : IDisplayControl
	{
		#region Fields

		/// <summary>
		/// Null until a valid request opens a controller, and null again after either close method.
		/// </summary>
		private static GenericMonitorControl _configurableMonitorControl;
		/// <summary>
		/// Cancelled by Close and CloseGracefully to end the polling loop.
		/// </summary>
		private readonly CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();
		/// <summary>
		/// Held by the commands, the polling loop and CloseInternal, so on one instance a setting
		/// change, a status query and a controller swap do not overlap.
		/// </summary>
		private readonly object _processCommandLock = new object();

		#endregion Fields

		#region Constructors

		public DisplayControlGeneric()
		{
			// Starts polling on a thread-pool task that is not awaited; it runs until the token is
			// cancelled.
			Task.Run(async () => { await PollDisplayForStatus(); });
		}

		#endregion Constructors

		#region Private Methods

		/// <summary>
		/// If the display IDs are empty, or the port or configuration file name is missing, this
		/// only logs a warning and returns the controller already open, which may be null, so
		/// callers must null-check the result.
		/// </summary>
		private GenericMonitorControl OpenCustomizableMonitorControl(MonitorRs232Request request)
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
				bool displayIdsSame = false;
				bool displayPortSame = false;
				bool configFileNameSame = false;
				if (_configurableMonitorControl != null)
				{
					// SequenceEqual is order-sensitive: requested IDs [1,2] against stored [2,1]
					// count as a change and force a new controller.
					displayIdsSame = request.DisplayIds.ToList().SequenceEqual(_configurableMonitorControl.DisplayIDs);
					displayPortSame = request.DisplayPort == _configurableMonitorControl.SerialPortName;
					// The controller stores a full path, but the request carries a bare file name,
					// so only the file-name part is compared; the full path is rebuilt below from
					// the local content path.
					configFileNameSame = request.ConfigurationFileName == Path.GetFileName(_configurableMonitorControl.ConfigFilePath);
				}

				if (_configurableMonitorControl == null || !displayIdsSame || !displayPortSame || !configFileNameSame)
				{
					// Either the settings have changed or the object is null, close up if needed and create a new one.
					string serialPort = request.DisplayPort;
					// The cast requires the request's DisplayIds to be a List<uint> instance.
					List<uint> displayIds = (List<uint>)request.DisplayIds;
					// The old controller is disposed before the new one is built; CloseInternal
					// takes the same lock, which is re-entrant for the thread already holding it.
					CloseInternal();
					// Any non-blank UseTestMonitorControl app setting selects
					// TestGenericMonitorControl; a missing or blank setting uses the real
					// controller.
					_configurableMonitorControl = string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["UseTestMonitorControl"]) ?
						new GenericMonitorControl() :
						new TestGenericMonitorControl();
					string configFilePath = Path.Combine(ContentManager.Util.Paths.LocalContentPath(), request.ConfigurationFileName);
					_configurableMonitorControl.Initialize(displayIds, serialPort, configFilePath);
				}
			}
			return _configurableMonitorControl;
		}

		private async Task PollDisplayForStatus()
		{
			while (!_cancelTokenSource.Token.IsCancellationRequested)
			{
				// No queries are sent until some command has opened a controller.
				if (_configurableMonitorControl != null)
				{
					lock (_processCommandLock)
					{
						UpdateDisplayInfo(_configurableMonitorControl);
					}
				}

				// Cancelling during the wait ends the delay by throwing TaskCanceledException,
				// which also ends the loop.
				await Task.Delay(TimeSpan.FromSeconds(60), _cancelTokenSource.Token);
			}
		}

		/// <summary>
		/// Creates the display info event arguments for the displays of the given request.
		/// </summary>
		private MachineDisplayInfoEventArgs CreateMachineDisplayInfoEventArgs(MonitorRs232Request request)
		{
			// IsDisplayConnected starts false, and commands set it only on success, so failure
			// events still carry the request's display identity.
			MachineDisplayInfoEventArgs machineDisplayInfoEventArgs = new MachineDisplayInfoEventArgs
			{
				DisplayType = request.DisplayType,
				DisplayPort = request.DisplayPort,
				DisplayIds = request.DisplayIds,
				IsDisplayConnected = false
			};

			return machineDisplayInfoEventArgs;
		}

		#endregion Private Methods

		#region DisplayControl Implementation

		/// <summary>
		/// Sets the volume level of the displays.
		/// </summary>
		public void SetVolume(MonitorRs232Request request, int volumeLevel)
		{
			lock (_processCommandLock)
			{
				GenericMonitorControl monitorControl = OpenCustomizableMonitorControl(request);
				MachineDisplayInfoEventArgs infoEventArgs = CreateMachineDisplayInfoEventArgs(request);
				if (monitorControl != null)
				{
					// The boolean result is taken as whether the displays were reachable; the
					// volume level is reported only when it is true.
					bool connected = monitorControl.SetSettingValueForDisplays("volume", volumeLevel.ToString());
					if (connected)
					{
						infoEventArgs.IsDisplayConnected = true;
						infoEventArgs.VolumeLevel = volumeLevel;
					}
					// Raised on success and on failure alike, but only when a controller exists.
					OnDisplayInfoChanged(infoEventArgs);
				}
			}
		}

		/// <summary>
		/// Send generic RS-232 command. Leverages the generic XML.
		/// </summary>
		public void HandleGenericRs232Command(MonitorRs232Request request, string setting, string value)
		{
			lock (_processCommandLock)
			{
				GenericMonitorControl monitorControl = OpenCustomizableMonitorControl(request);
				MachineDisplayInfoEventArgs infoEventArgs = CreateMachineDisplayInfoEventArgs(request);

				if (monitorControl != null)
				{
					// The setting name and value are passed through unchanged.
					bool connected = monitorControl.SetSettingValueForDisplays(setting, value);
					if (connected)
					{
						infoEventArgs.IsDisplayConnected = true;
					}
					OnDisplayInfoChanged(infoEventArgs);
				}
			}
		}

		/// <summary>
		/// Turns the power of the displays on or off.
		/// </summary>
		/// <param name="powerOn">True to turn the power on, false to turn it off.</param>
		public void SetPower(MonitorRs232Request request, bool powerOn)
		{
			lock (_processCommandLock)
			{
				GenericMonitorControl monitorControl = OpenCustomizableMonitorControl(request);
				MachineDisplayInfoEventArgs infoEventArgs = CreateMachineDisplayInfoEventArgs(request);

				if (monitorControl != null)
				{
					// Power is sent as the strings ON or OFF, the same values the status poll
					// checks for.
					bool connected = monitorControl.SetSettingValueForDisplays("power", powerOn ? "ON" : "OFF");
					if (connected)
					{
						infoEventArgs.IsDisplayConnected = true;
						infoEventArgs.IsDisplayPoweredOn = powerOn;
					}
					OnDisplayInfoChanged(infoEventArgs);
				}
			}
		}

		public void SetMonitorVideoInput(MonitorRs232Request request, MonitorVideoInput input)
		{
			lock (_processCommandLock)
			{
				GenericMonitorControl monitorControl = OpenCustomizableMonitorControl(request);
				MachineDisplayInfoEventArgs infoEventArgs = CreateMachineDisplayInfoEventArgs(request);
				if (monitorControl != null)
				{
					// The enum member name is sent to the display, while the event carries the
					// NameFromInput form of the same input.
					string inputName = System.Enum.GetName(typeof(MonitorVideoInput), input);
					bool connected = monitorControl.SetSettingValueForDisplays("input", inputName);
					if (connected)
					{
						infoEventArgs.IsDisplayConnected = true;
						infoEventArgs.MonitorVideoInput = MonitorVideoInputInfo.NameFromInput(input);
					}
					OnDisplayInfoChanged(infoEventArgs);
				}
			}
		}

		/// <summary>
		/// Send the autoAdjust command to the monitor via USB RS-232.
		/// </summary>
		public void AutoAdjust(MonitorRs232Request request)
		{
			lock (_processCommandLock)
			{
				GenericMonitorControl monitorControl = OpenCustomizableMonitorControl(request);
				MachineDisplayInfoEventArgs infoEventArgs = CreateMachineDisplayInfoEventArgs(request);

				if (monitorControl != null)
				{
					// autoAdjust takes no value, so an empty string is sent.
					bool connected = monitorControl.SetSettingValueForDisplays("autoAdjust", "");
					if (connected)
					{
						infoEventArgs.IsDisplayConnected = true;
					}
					OnDisplayInfoChanged(infoEventArgs);
				}
			}
		}

		/// <summary>
		/// Detaches the controller before disposing it, so the next command finds null and builds a
		/// fresh one.
		/// </summary>
		private void CloseInternal()
		{
			lock (_processCommandLock)
			{
				GenericMonitorControl instance = _configurableMonitorControl;
				_configurableMonitorControl = null;
				instance?.Dispose();
			}
		}

		/// <summary>
		/// Free resources grabbed by this class instance.
		/// </summary>
		public void Close()
		{
			// Performs the same detach-then-dispose steps as CloseInternal, but without taking
			// _processCommandLock.
			_cancelTokenSource.Cancel();

			GenericMonitorControl instance = _configurableMonitorControl;
			_configurableMonitorControl = null;
			instance?.Dispose();
		}

		/// <summary>
		/// Free resources that should be released if we are attempting to exit the app gracefully.
		/// </summary>
		public void CloseGracefully()
		{
			// Cancelling first stops further polls; CloseInternal then waits for any command or
			// poll that holds the lock before disposing.
			_cancelTokenSource.Cancel();
			CloseInternal();
		}

		private void UpdateDisplayInfo(GenericMonitorControl monitorControl)
		{
			if (monitorControl != null)
			{
				// Only the power reply can clear this flag.
				bool connected = true;
				MachineDisplayInfoEventArgs infoEventArgs = new MachineDisplayInfoEventArgs
				{
					DisplayId = monitorControl.DisplayIDs[0],
					DisplayIds = monitorControl.DisplayIDs,
					DisplayPort = monitorControl.SerialPortName,
					DisplayType = MachineDisplayType.Generic,
				};

				// Defaults that the replies below may overwrite.
				infoEventArgs.IsDisplayPoweredOn = true;
				infoEventArgs.MonitorSerialNumber = "UNKNOWN";
				infoEventArgs.MonitorVideoInput = "EMPTY";

				string powerValue = monitorControl.GetCurrentSettingValue("power", ZalvaTro.Base.LogLevel.Warn);
				// Compared case-insensitively: "on" means connected and powered on; "off" means
				// connected and powered off; null or anything else, such as "STANDBY", means
				// disconnected and powered off.
				if (powerValue == default(string) || (powerValue.ToUpper() != "ON" && powerValue.ToUpper() != "OFF"))
				{
					connected = false;
				}
				if (powerValue == default(string) || powerValue.ToUpper() != "ON")
				{
					infoEventArgs.IsDisplayPoweredOn = false;
				}

				// Every '0' character is stripped, so "HDMI01" becomes "HDMI1"; a null reply stays
				// null through ?. and is skipped.
				string inputValue = monitorControl.GetCurrentSettingValue("input", ZalvaTro.Base.LogLevel.Warn)?.Replace("0", "");

				// If monitor returned input data, we'll report it.
				if (!string.IsNullOrEmpty(inputValue))
				{
					// MonitorVideoInput was set to "EMPTY" just above, so any non-empty reply
					// takes this branch.
					if (infoEventArgs.MonitorVideoInput == "EMPTY")
					{
						infoEventArgs.MonitorVideoInput = inputValue;
					}
					else if (infoEventArgs.MonitorVideoInput != inputValue)
					{
						infoEventArgs.MonitorVideoInput = "UNKNOWN"; // If both TVs don't agree, report UNKNOWN
					}
				}

				string volumeValue = monitorControl.GetCurrentSettingValue("volume", ZalvaTro.Base.LogLevel.Warn);
				// The volume is kept only if the reply parses as an integer; otherwise VolumeLevel
				// stays unset.
				if (int.TryParse(volumeValue, out int volumeLevel))
				{
					infoEventArgs.VolumeLevel = volumeLevel;
				}

				// The serial number is asked for only when there is exactly one display ID;
				// otherwise it stays "UNKNOWN".
				if (monitorControl.DisplayIDs.Count == 1)
				{
					// Queried at Info log level, whereas the other queries use Warn.
					string serialNumber = monitorControl.GetCurrentSettingValue("serialNumber", ZalvaTro.Base.LogLevel.Info);
					if (!string.IsNullOrEmpty(serialNumber))
					{
						infoEventArgs.MonitorSerialNumber = serialNumber;
					}
				}

				// An event is raised on every poll, whether or not the display answered.
				infoEventArgs.IsDisplayConnected = connected;
				OnDisplayInfoChanged(infoEventArgs);
			}
		}

		/// <summary>
		/// Place inquiries as to the display serial ID, input type and power state
		/// </summary>
		public void UpdateDisplayInfo(MonitorRs232Request request)
		{
			// We can only check status for configurable TVs that have valid settings
			if (request.DisplayType != MachineDisplayType.NonRs232 && !string.IsNullOrEmpty(request.DisplayPort))
			{
				// The controller may be rebuilt from this request before it is queried, all under
				// the lock.
				lock (_processCommandLock)
				{
					GenericMonitorControl monitorControl = OpenCustomizableMonitorControl(request);
					// A null controller, returned for invalid settings, is ignored by the private
					// overload.
					UpdateDisplayInfo(monitorControl);
				}
			}
		}

		public event EventHandler MonitorOpened;
		private void OnMonitorOpened()
		{
			MonitorOpened?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Handlers run synchronously on the command or polling thread while _processCommandLock is
		/// held.
		/// </summary>
		public event EventHandler<MachineDisplayInfoEventArgs> DisplayInfoChanged;
		private void OnDisplayInfoChanged(MachineDisplayInfoEventArgs e)
		{
			DisplayInfoChanged?.Invoke(this, e);
		}
		#endregion DisplayControl Implementation
	}
}
