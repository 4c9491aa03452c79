/*
 * Holds the executors that carry out individual player commands inside the service; each overrides
 * ExecuteInternal to read the command's parameters and apply them. Most write straight into the
 * shared DeviceSettings or deployment settings, and several then call a ServiceMain method such as
 * ConfigurePlayerRestarter or RefreshServiceHostBasedOnSettings so the running service picks up
 * the new values. Optional parameters are read through ParameterExists or TryGetParameterValue, so
 * an absent one leaves the current setting unchanged. Executors that restart the machine or
 * player, change the socket host, renew a license or forward commands report IsAsync as true.
 * Rs232CommandExecutor builds the display request once in its constructor for the display power
 * executors to use.
 */
using System;
using System.IO;
using System.IO.Compression;
using ContentPlayerService.CloudServices;
using ZALVATRO.DeviceManagement;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.DataModel.Converters;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared;
using ZalvaTro.ContentPlayerShared.DataModel;
using Util;

namespace ContentPlayerService.Commands
{
    internal class ConfigureCommandPollingExecutor : CommandGeneralExecutor
    {
        public ConfigureCommandPollingExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        /// <summary>
        /// Enabled is read before any write, so if that read throws, neither polling setting has
        /// changed. A missing Interval keeps the current polling interval while Enabled is still
        /// applied.
        /// </summary>
        protected override void ExecuteInternal()
        {
            bool enabled = BooleanParameterValue("Enabled");

            var deploymentSettings = DeploymentSettingsForCommand;
            if (ParameterExists("Interval"))
            {
                TimeSpan interval = TimeSpanParameterValue("Interval");
                deploymentSettings.CommandPollingInterval = interval;
            }

            deploymentSettings.IsCommandPollingEnabled = enabled;
        }
    }

    internal class ConfigureLogScreenshotExecutor : CommandGeneralExecutor
    {
        public ConfigureLogScreenshotExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        /// <summary>
        /// Same shape as command polling but on DeviceSettings: Interval is optional and replaces
        /// ScreenshotInterval only when given, then IsScreenshotLogged takes the Enabled value.
        /// </summary>
        protected override void ExecuteInternal()
        {
            bool enabled = BooleanParameterValue("Enabled");

            if (ParameterExists("Interval"))
            {
                TimeSpan interval = TimeSpanParameterValue("Interval");
                DeviceSettings.ScreenshotInterval = interval;
            }

            DeviceSettings.IsScreenshotLogged = enabled;
        }
    }

    internal class ConfigureMulticastExecutor : CommandGeneralExecutor
    {
        public ConfigureMulticastExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        /// <summary>
        /// Each of the four settings changes only when its parameter is present, so a command with
        /// just MulticastPort leaves the role, address and TTL as they were. The three string
        /// values are stored as given in the Expr properties, while MulticastTtl is read as an
        /// integer.
        /// </summary>
        protected override void ExecuteInternal()
        {
            string syncType;
            if (TryGetParameterValue("SyncRole", out syncType))
            {
                DeviceSettings.SyncTypeExpr = syncType;
            }

            string multicastIP;
            if (TryGetParameterValue("MulticastIPAddress", out multicastIP))
            {
                DeviceSettings.MulticastIPAddressExpr = multicastIP;
            }

            string multicastPort;
            if (TryGetParameterValue("MulticastPort", out multicastPort))
            {
                DeviceSettings.MulticastPortExpr = multicastPort;
            }

            if (ParameterExists("MulticastTtl"))
            {
                DeviceSettings.MulticastTtl = IntegerParameterValue("MulticastTtl");
            }
        }
    }

    internal class ConfigurePlayerRestartExecutor : CommandGeneralExecutor
    {
        public ConfigurePlayerRestartExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        /// <summary>
        /// Both flags are computed first so the conflict check throws ArgumentException before any
        /// setting is written. TimeOfDay switches recurrence to Daily and Interval switches it to
        /// Interval. With neither, the recurrence type and its times stay as they were, and only
        /// Enabled, if given, changes.
        /// </summary>
        protected override void ExecuteInternal()
        {
            var hasTimeOfDay = ParameterExists("TimeOfDay");
            var hasInterval = ParameterExists("Interval");

            if (hasTimeOfDay && hasInterval)
            {
                throw new ArgumentException("ConfigurePlayerRestartExecutor: Cannot specify both TimeOfDay and Interval parameters.");
            }

            if (ParameterExists("Enabled"))
            {
                DeviceSettings.WantPlayerRestart = BooleanParameterValue("Enabled");
            }

            if (hasTimeOfDay)
            {
                DeviceSettings.PlayerRestartTime = DateTimeParameterValue("TimeOfDay");
                DeviceSettings.PlayerRestartRecurrenceType = RecurringTimeType.Daily;
            }
            else if (hasInterval)
            {
                DeviceSettings.PlayerRestartInterval = TimeSpanParameterValue("Interval");
                DeviceSettings.PlayerRestartRecurrenceType = RecurringTimeType.Interval;
            }

            // Runs after every write, even when the command changed nothing, so the restarter is
            // reconfigured from the current settings each time this command executes.
            Service.ConfigurePlayerRestarter();
        }
    }

    internal class ConfigurePlaylogUploadIntervalExecutor : CommandGeneralExecutor
    {
        public ConfigurePlaylogUploadIntervalExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        /// <summary>
        /// TimeWindows is optional and replaces the existing windows only when present. The Enabled
        /// value goes to WantSendLogs, the same flag ConfigureUploadLogsExecutor sets.
        /// </summary>
        protected override void ExecuteInternal()
        {
            if (ParameterExists("TimeWindows"))
            {
                var timeWindows = TimeWindowListParameterValue("TimeWindows");
                DeviceSettings.SendLogsTimeWindows = timeWindows;
            }
            DeviceSettings.WantSendLogs = BooleanParameterValue("Enabled");
        }
    }

    internal class ConfigureUploadLogsExecutor : CommandGeneralExecutor
    {
        public ConfigureUploadLogsExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            DeviceSettings.WantSendLogs = BooleanParameterValue("Enabled");
        }
    }

    internal class ConfigureUploadScreenshotExecutor : CommandGeneralExecutor
    {
        public ConfigureUploadScreenshotExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            var enabled = BooleanParameterValue("Enabled");
            DeviceSettings.WantSendScreenshot = enabled;
        }
    }

    internal class ConfigureWatchMemoryUsageExecutor : CommandGeneralExecutor
    {
        public ConfigureWatchMemoryUsageExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        /// <summary>
        /// Both parameters are optional, and the memory monitor is reconfigured afterwards in every
        /// case.
        /// </summary>
        protected override void ExecuteInternal()
        {
            if (ParameterExists("Enabled"))
            {
                DeviceSettings.WatchMemoryUsage = BooleanParameterValue("Enabled");
            }

            if (ParameterExists("Threshold"))
            {
                // Threshold is taken in megabytes and stored in bytes: 1.5 becomes 1.5 × 1024 ×
                // 1024 = 1572864. A fractional result such as 0.1 → 104857.6 is truncated to
                // 104857 by the cast to ulong.
                double threshold = DoubleParameterValue("Threshold");
                DeviceSettings.MemoryUsageThresholdBytes = (ulong)(threshold * 1024d * 1024d);
            }

            Service.ConfigureProcessMemoryMonitor();
        }
    }

    internal class DeletePersistentVariablesExecutor : CommandGeneralExecutor
    {
        public DeletePersistentVariablesExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            string message;
            // A failed delete is only logged, with the message returned by the service. Nothing is
            // thrown, so the command still completes normally.
            bool deleted = Service.DeletePersistedVariables(out message);
            if (!deleted)
            {
                Logging.Logger.Error("DeletePersistentVariables: Failed to delete persistent variables: " + message + ".");
            }
        }
    }

    internal class DisableAutoDisplayPowerExecutor : CommandExecutor<PlayerCommandDisableAutoDisplayPower>
    {
        public DisableAutoDisplayPowerExecutor(ServiceMain service, PlayerCommandDisableAutoDisplayPower command)
            : base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            DeviceSettings.IsDisplayPowerManaged = false;
        }
    }

    internal class DisableAutoRebootExecutor : CommandExecutor<PlayerCommandDisableAutoReboot>
    {
        public DisableAutoRebootExecutor(ServiceMain service, PlayerCommandDisableAutoReboot command)
            : base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            DeviceSettings.WantReboot = false;
        }
    }

    internal class DisableCheckForSoftwareUpdateExecutor : CommandExecutor<PlayerCommandDisableCheckForUpdate>
    {
        public DisableCheckForSoftwareUpdateExecutor(ServiceMain service, PlayerCommandDisableCheckForUpdate command)
            : base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            DeviceSettings.WantCheckForSoftwareUpdate = false;
        }
    }

    internal class DisableClippingWorkaroundExecutor : CommandGeneralExecutor
    {
        public DisableClippingWorkaroundExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            Service.DeviceSettings.IsClippingWorkaroundEnabled = false;
        }
    }

    internal class DisableResizeWorkaroundExecutor : CommandGeneralExecutor
    {
        public DisableResizeWorkaroundExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            Service.DeviceSettings.IsResizeWorkaroundEnabled = false;
        }
    }

    internal class DisableSocketRequestExecutor : CommandGeneralExecutor
    {
        public DisableSocketRequestExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        public override bool IsAsync
        {
            get { return true; }
        }

        /// <summary>
        /// UseSocket is cleared before the refresh so the host is rebuilt from the updated setting.
        /// </summary>
        protected override void ExecuteInternal()
        {
            Service.DeviceSettings.UseSocket = false;
            Service.RefreshServiceHostBasedOnSettings();
        }
    }

    internal class DisplayOffExecutor : Rs232CommandExecutor<PlayerCommandDisplayOff>
    {
        public DisplayOffExecutor(ServiceMain service, PlayerCommandDisplayOff command)
            : base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            // Request was built from this command in the Rs232CommandExecutor constructor. False
            // asks for power off; DisplayOnExecutor passes true with its own request.
            DisplayControl.SetPower(Request, false);
        }
    }

    internal class DisplayOnExecutor : Rs232CommandExecutor<PlayerCommandDisplayOn>
    {
        public DisplayOnExecutor(ServiceMain service, PlayerCommandDisplayOn command)
            : base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            DisplayControl.SetPower(Request, true);
        }
    }

    internal class EnableAutoDisplayPowerExecutor : CommandExecutor<PlayerCommandEnableAutoDisplayPower>
    {
        public EnableAutoDisplayPowerExecutor(ServiceMain service, PlayerCommandEnableAutoDisplayPower command)
            : base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            // The display type, port and ids are written before IsDisplayPowerManaged is turned
            // on. When the command has no ids, a one-element array holding 0 is stored; otherwise
            // the command's ids are copied into a new array.
            DeviceSettings.DisplayType = Command.DisplayType;
            DeviceSettings.DisplayPort = Command.DisplayPort;
            DeviceSettings.DisplayIds = Command.DisplayIds != null ? Command.DisplayIds.ToArray() : new uint[1];
            DeviceSettings.IsDisplayPowerManaged = true;
        }
    }

    internal class EnableAutoRebootExecutor : CommandExecutor<PlayerCommandEnableAutoReboot>
    {
        public EnableAutoRebootExecutor(ServiceMain service, PlayerCommandEnableAutoReboot command)
            : base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            DeviceSettings.WantReboot = true;
        }
    }



    internal class EnableCheckForSoftwareUpdateExecutor : CommandExecutor<PlayerCommandEnableCheckForUpdate>
    {
        public EnableCheckForSoftwareUpdateExecutor(ServiceMain service, PlayerCommandEnableCheckForUpdate command)
            : base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            DeviceSettings.WantCheckForSoftwareUpdate = true;
        }
    }

    internal class EnableClippingWorkaroundExecutor : CommandGeneralExecutor
    {
        public EnableClippingWorkaroundExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            if (ShouldExecute)
            {
                Service.DeviceSettings.IsClippingWorkaroundEnabled = true;
            }
        }

        /// <summary>
        /// The workaround is enabled unless CheckHardware is true and the service is not on
        /// problematic hardware. For example, CheckHardware "true" on ordinary hardware skips it,
        /// while a missing or unparsable value such as "yes" enables it unconditionally.
        /// </summary>
        private bool ShouldExecute
        {
            get
            {
                return !WantCheckHardware || Service.IsRunningOnProblematicHardware;
            }
        }

        private bool WantCheckHardware
        {
            get
            {
                // bool.TryParse accepts "true" or "false" in any letter case, with surrounding
                // whitespace. Any other text logs a warning and counts as false.
                string value;
                if (TryGetParameterValue("CheckHardware", out value))
                {
                    bool wantCheckHardware;
                    if (bool.TryParse(value, out wantCheckHardware))
                        return wantCheckHardware;
                    Logging.Logger.Warn(string.Format("{0}: invalid {1} value \"{2}\". Defaulting to {3}", 
                        "EnableClippingWorkaroundExecutor", "CheckHardware", value, false));
                    return false;
                }
                return false;
            }
        }
    }

    internal class EnableResizeWorkaroundExecutor : CommandGeneralExecutor
    {
        public EnableResizeWorkaroundExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }


        protected override void ExecuteInternal()
        {
            // The rule is only computed and stored when the workaround is actually enabled, so a
            // skipped command leaves ResizeWorkaroundRule unchanged.
            if (ShouldExecute)
            {
                Service.DeviceSettings.IsResizeWorkaroundEnabled = true;
                Service.DeviceSettings.ResizeWorkaroundRule = RuleFromParameters();
            }
        }

        private bool ShouldExecute
        {
            get
            {
                return !WantCheckHardware || Service.IsRunningOnProblematicHardware;
            }
        }

        private bool WantCheckHardware
        {
            get
            {
                // Same parsing and fallback as the CheckHardware lookup in
                // EnableClippingWorkaroundExecutor.
                string value;
                if (TryGetParameterValue("CheckHardware", out value))
                {
                    bool wantCheckHardware;
                    if (bool.TryParse(value, out wantCheckHardware))
                        return wantCheckHardware;
                    Logging.Logger.Warn(string.Format("{0}: invalid {1} value \"{2}\". Defaulting to {3}",
                        "EnableResizeWorkaroundExecutor", "CheckHardware", value, false));
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Startup and FirstVideo are matched ignoring case, and a matching value is returned with
        /// its original casing, so "startup" is stored as "startup". Any other value logs a warning
        /// and becomes FirstVideo; a missing Rule becomes FirstVideo without a warning.
        /// </summary>
        private string RuleFromParameters()
        {
            string rule;
            if (TryGetParameterValue("Rule", out rule))
            {
                if (!"Startup".Equals(rule, StringComparison.OrdinalIgnoreCase) &&
                    !"FirstVideo".Equals(rule, StringComparison.OrdinalIgnoreCase))
                {
                    Logging.Logger.Warn("EnableResizeWorkaroundExecutor: invalid Rule value \"" + rule + "\". Defaulting to FirstVideo");
                    rule = "FirstVideo";
                }
            }
            else
                rule = "FirstVideo";
            return rule;
        }
    }

    internal class EnableSocketRequestExecutor : CommandGeneralExecutor
    {
        public EnableSocketRequestExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        public override bool IsAsync
        {
            get { return true; }
        }

        protected override void ExecuteInternal()
        {
            // Both credentials must be present and not blank. Otherwise the command does nothing
            // and logs nothing, leaving UseSocket and the host as they were. The socket is
            // switched on and given its credentials before the host is refreshed.
            if (ParameterExists("Username") && ParameterExists("Password"))
            {
                string username = ParameterValue("Username");
                string password = ParameterValue("Password");
                
                if (!String.IsNullOrWhiteSpace(username) && !String.IsNullOrWhiteSpace(password))
                {
                    Service.DeviceSettings.UseSocket = true;
                    Service.DeviceSettings.SetSocketCredentials(username, password);

                    Service.RefreshServiceHostBasedOnSettings();
                }
            }
        }
    }

    internal class OverrideChannelExecutor : CommandExecutor<PlayerCommandOverrideChannel>
    {
        public OverrideChannelExecutor(ServiceMain service, PlayerCommandOverrideChannel command)
            : base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            // A positive Duration wins: the end time is local now plus Duration, so 30 minutes
            // sent at 14:00 ends at 14:30. A zero or negative Duration uses EndTimeOrNull instead.
            // The command's attributes are passed along as the override's variables.
            Service.OverrideChannel(Profile, new ChannelOverride 
            {
                ChannelId = Command.ChannelId,
                EndDateTime = Command.Duration > TimeSpan.Zero ? DateTime.Now + Command.Duration : Command.EndTimeOrNull,
                Variables = Command.Attributes,
            });
        }
    }

    internal class RebootExecutor : CommandExecutor<PlayerCommandReboot>
    {
        public RebootExecutor(ServiceMain service, PlayerCommandReboot command)
            : base(service, command)
        {
        }

        public override bool IsAsync
        {
            get { return true; }
        }

        protected override void ExecuteInternal()
        {
            // Restarts the whole machine, tagged with PlayerCommandAutoReboot as the close reason.
            Service.RestartMachine(PlayerCloseReason.PlayerCommandAutoReboot);
        }
    }

    internal class RefreshStatusExecutor : CommandExecutor<PlayerCommandRefreshStatus>
    {
        public RefreshStatusExecutor(ServiceMain service, PlayerCommandRefreshStatus command)
            : base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            Service.UpdateDisplayInfo();
        }
    }

    internal class RenewLegacyLicenseExecutor : CommandExecutor<PlayerCommandRenewLicense>
    {
        public RenewLegacyLicenseExecutor(ServiceMain service, PlayerCommandRenewLicense command)
            : base(service, command)
        {
        }

        public override bool IsAsync 
        {
            get { return true; }
        }

        protected override void ExecuteInternal()
        {
            // Task.Run starts activation on the thread pool and the task is not awaited.
            // ExecuteInternal therefore returns before activation ends, and an exception from
            // activation stays in that task instead of reaching this executor.
            Task.Run(() => Service.ActivateLegacyLicense(Command.LicenseKey));
        }
    }

    internal class RestartPlayerExecutor : CommandGeneralExecutor
    {
        public RestartPlayerExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        public override bool IsAsync
        {
            get { return true; }
        }  

        protected override void ExecuteInternal()
        {
            string reason;
            // The return value is ignored because a missing Reason and an empty one are treated
            // the same: both become "Initiated from command".
            TryGetParameterValue("Reason", out reason);
            if (string.IsNullOrEmpty(reason))
                reason = "Initiated from command";
            Service.SendPlayerRestartRequest(reason, PlayerCloseReason.CloseAlreadyRunningApp);
        }
    }

    /// <summary>
    /// Executors for RS-232 display commands. T names the concrete command subtype while the base
    /// stays typed on PlayerCommandRs232, so the factory can return them all as
    /// CommandExecutor&lt;PlayerCommandRs232&gt;.
    /// </summary>
    abstract class Rs232CommandExecutor<T> : CommandExecutor<PlayerCommandRs232>
        where T : PlayerCommandRs232
    {
        public Rs232CommandExecutor(ServiceMain service, PlayerCommandRs232 command)
            : base(service, command)
        {
            // Built once during construction, from the command and the deployment configuration,
            // after the base constructor has stored the command. If building the request throws,
            // the executor is never created and the failure surfaces in the factory.
            Request = MonitorRs232RequestBuilder.RequestFromRs232Command(Command, DeploymentConfigurationManager);
        }

        protected MonitorRs232Request Request { get; private set; }

        /// <summary>
        /// The cast succeeds when the executor was built with a T, as the factory does by casting
        /// to each subtype before construction. Otherwise reading this property throws
        /// InvalidCastException.
        /// </summary>
        protected T TypedCommand { get { return (T)this.Command; } }
    }

    internal class SendCommandToPlayerExecutor : CommandExecutor<PlayerCommand>
    {
        public SendCommandToPlayerExecutor(ServiceMain service, PlayerCommand command)
            : base(service, command)
        {
        }

        public override bool IsAsync 
        {
            get { return true; }
        }

        protected override void ExecuteInternal()
        {
            // The command is forwarded unchanged to the service's listeners, and nothing here
            // waits for or inspects the outcome.
            Service.SendCommandToListenersAsync(Command);
        }
    }

    internal class SendInstallerParametersExecutor : CommandGeneralExecutor
    {
        public SendInstallerParametersExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        /// <summary>
        /// Any failure, including reading Parameters or writing the file, is logged and swallowed,
        /// so the command never fails from here.
        /// </summary>
        protected override void ExecuteInternal()
        {
            try
            {
                string parameters = ParameterValue("Parameters");

                // The data directory is created if absent before the file is written. WriteAllText
                // replaces the whole file, so only the latest parameters are kept.
                if (!Directory.Exists(Paths.InstallerDataPath))
                {
                    Directory.CreateDirectory(Paths.InstallerDataPath);
                }
                File.WriteAllText(Paths.InstallerCommandLinePath, parameters);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("SendInstallerParametersExecutor: failed to write parameters to file: " + ex.Message + ".");
            }
        }
    }
}
