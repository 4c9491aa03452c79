/*
 * Maps incoming player commands to the executor that runs them. A raw message is first built into
 * a typed PlayerCommand, its attributes then go through DecryptAttributes, and the command's
 * runtime type selects an executor. RS-232 commands are dispatched by subtype and general commands
 * by name, each in a helper method. Several commands are not handled locally but wrapped in a
 * SendCommandToPlayerExecutor. A command that matches nothing yields null, so callers must handle
 * a null executor.
 */
using ContentManager.DataModel;
using ZALVATRO.DeviceManagement;

namespace ZALVATRO.ContentPlayerTasks.Commands {
    internal class CommandExecutorFactory : ICommandExecutorFactory {
        public CommandExecutorFactory(MainTask mainTask) {
            // The main task is stored without a check; executors built on CommandExecutor reject a
            // null main task when they are constructed.
            _mainTask = mainTask;
        }

        public ICommandExecutor CreateExecutor(PlayerCommandMessage message) {
            // The message's name and attributes, with the default internal time-to-live, build the
            // typed command. If creation yields null, the overload below throws
            // ArgumentNullException.
            PlayerCommand command = PlayerCommand.CreatePlayerCommand(
                message.CommandName,
                PlayerCommandMetadata.DefaultInternalTimeToLive,
                message.Attributes,
                checkOldStylePrefix: true
            );

            return CreateExecutor(command);
        }

        public ICommandExecutor CreateExecutor(PlayerCommand command) {
            if (command == null)
                throw new System.ArgumentNullException(nameof(command));

            // DecryptAttributes runs before any executor is built, so every executor reads the
            // attributes as that call leaves them.
            PlayerCommand.DecryptAttributes(command);

            // Type tests run top to bottom and the first match wins, so a subtype must be tested
            // before any base type it derives from. PlayerCommandRs232 subtypes are resolved by
            // the helper, and PlayerCommandGeneral is tested last and dispatched by name.
            // PlayerCommandSendReaderId is forwarded to the player, and a command that matches no
            // test returns null.
            return
                command is PlayerCommandDisableAutoDisplayPower c1
                    ? new DisableAutoDisplayPowerExecutor(_mainTask, c1)
                    : command is PlayerCommandEnableAutoDisplayPower c2
                        ? new EnableAutoDisplayPowerExecutor(_mainTask, c2)
                        : command is PlayerCommandDisableAutoReboot c3
                            ? new DisableAutoRebootExecutor(_mainTask, c3)
                            : command is PlayerCommandEnableAutoReboot c4
                                ? new EnableAutoRebootExecutor(_mainTask, c4)
                                : command is PlayerCommandDisableCheckForUpdate c5
                                    ? new DisableCheckForSoftwareUpdateExecutor(_mainTask, c5)
                                    : command is PlayerCommandEnableCheckForUpdate c6
                                        ? new EnableCheckForSoftwareUpdateExecutor(_mainTask, c6)
                                        : command is PlayerCommandRs232 c7
                                            ? CreateExecutorForRs232Command(c7)
                                            : command is PlayerCommandReboot c8
                                                ? new RebootExecutor(_mainTask, c8)
                                                : command is PlayerCommandSetAutoRebootTime c9
                                                    ? new SetAutoRebootTimeExecutor(_mainTask, c9)
                                                    : command is PlayerCommandSetCheckForUpdateTime c10
                                                        ? new SetCheckForSoftareUpdateTimeExecutor(_mainTask, c10)
                                                        : command is PlayerCommandSetDisplayOffEnd c11
                                                            ? new SetDisplayOffEndExecutor(_mainTask, c11)
                                                            : command is PlayerCommandSetDisplayOffStart c12
                                                                ? new SetDisplayOffStartExecutor(_mainTask, c12)
                                                                : command is PlayerCommandRefreshStatus c13
                                                                    ? new RefreshStatusExecutor(_mainTask, c13)
                                                                    : command is PlayerCommandSetTickerMetrics c14
                                                                        ? new SetTickerMetricsExecutor(_mainTask, c14)
                                                                        : command is PlayerCommandSetConfigurationHotSpot c15
                                                                            ? new SetConfigurationHotSpotExecutor(_mainTask, c15)
                                                                            : command is PlayerCommandSetAccessCode c23
                                                                                ? new SetAccessCodeExecutor (_mainTask, c23)
                                                                                : command is PlayerCommandCheckForUpdate c16
                                                                                    ? new CheckForSoftwareUpdateExecutor(_mainTask, c16)
                                                                                    : command is PlayerCommandOverrideChannel c17
                                                                                        ? new OverrideChannelExecutor(_mainTask, c17)
                                                                                        : command is PlayerCommandUpdateProgressiveData c18
                                                                                            ? new UpdateProgressiveDataExecutor(_mainTask, c18)
                                                                                            : command is PlayerCommandSendLogs c19
                                                                                                ? new UploadLogsExecutor(_mainTask, c19)
                                                                                                : command is PlayerCommandSendReaderId
                                                                                                    ? SendCommandToPlayer(command)
                                                                                                    : command is PlayerCommandGeneral c29
                                                                                                        ? CreateExecutorForPlayerCommandGeneral(c29)
                                                                                                        : null
            ;
        }

        /// <summary>
        /// Dispatch uses the exact, case-sensitive CommandName string. StopPlayer,
        /// UploadScreenshot, RunScript and SetVariable are forwarded to the player rather than run
        /// here. Any name not listed, including a different capitalisation, gives null.
        /// </summary>
        private ICommandExecutor CreateExecutorForPlayerCommandGeneral(PlayerCommandGeneral command) {
            return command.CommandName switch {
                "StopPlayer"							=> SendCommandToPlayer(command),
                "AutoCalibrateDisplay"					=> new AutoAdjustDisplayExecutor(_mainTask, command),
                "SetSoftwareUpdateLocation"				=> new SetSoftwareUpdateLocationExecutor(_mainTask, command),
                "SetDeploymentPollingInterval"			=> new SetDeploymentPollingIntervalExecutor(_mainTask, command),
                "ConfigureDeploymentProperties"			=> new ConfigureDeploymentPropertiesExecutor(_mainTask, command),
                "StoreData"								=> new StoreDataExecutor(_mainTask, command),
                "UploadStatus"							=> new UploadStatusExecutor(_mainTask, command),
                "SetStatusUploadInterval"				=> new SetStatusUploadIntervalExecutor(_mainTask, command),
                "ConfigureLogScreenshot"				=> new ConfigureLogScreenshotExecutor(_mainTask, command),
                "ConfigureCommandPolling"				=> new ConfigureCommandPollingExecutor(_mainTask, command),
                "ConfigureUploadLogs"					=> new ConfigureUploadLogsExecutor(_mainTask, command),
                "ConfigurePlaylogUploadInterval"		=> new ConfigurePlaylogUploadIntervalExecutor(_mainTask, command),
                "ConfigureUploadScreenshot"				=> new ConfigureUploadScreenshotExecutor(_mainTask, command),
                "SetHotSpots"							=> new SetHotSpotsExecutor(_mainTask, command),
                "UploadScreenshot"						=> SendCommandToPlayer(command),
                "RunScript"								=> SendCommandToPlayer(command),
                "CheckDeployment"						=> new CheckDeploymentExecutor(_mainTask, command),
                "ConfigureMulticast"					=> new ConfigureMulticastExecutor(_mainTask, command),
                "ConfigureWatchMemoryUsage"				=> new ConfigureWatchMemoryUsageExecutor(_mainTask, command),
                "ConfigurePlayerRestart"				=> new ConfigurePlayerRestartExecutor(_mainTask, command),
                "RestartPlayer"							=> new RestartPlayerExecutor(_mainTask, command),
                "SendInstallerParameters"				=> new SendInstallerParametersExecutor(_mainTask, command),
                "ClearCache"							=> new ClearCacheExecutor(_mainTask, command),
                "DeletePersistentVariables"				=> new DeletePersistentVariablesExecutor(_mainTask, command),
                "SetVariable"							=> SendCommandToPlayer(command),
                "ActivateCloudLicense"					=> new ActivateCloudLicenseExecutor(_mainTask, command),
                "SendLogsToCloud"						=> new SendLogsToCloudExecutor(_mainTask, command),
                "ClearLogs"								=> new ClearLogsExecutor(_mainTask, command),
                "EnableResizeWorkaround"				=> new EnableResizeWorkaroundExecutor(_mainTask, command),
                "DisableResizeWorkaround"				=> new DisableResizeWorkaroundExecutor(_mainTask, command),
                "EnableClippingWorkaround"				=> new EnableClippingWorkaroundExecutor(_mainTask, command),
                "DisableClippingWorkaround"				=> new DisableClippingWorkaroundExecutor(_mainTask, command),

                    _ => null
            };
        }

        /// <summary>
        /// RS-232 subtypes are tested in order; an RS-232 command of any other subtype returns
        /// null, which CreateExecutor passes back unchanged.
        /// </summary>
        private CommandExecutor<PlayerCommandRs232> CreateExecutorForRs232Command(PlayerCommandRs232 command) {
            return command is PlayerCommandDisplayOff c1
                    ? new DisplayOffExecutor(_mainTask, c1)
                    : command is PlayerCommandDisplayOn c2
                        ? new DisplayOnExecutor(_mainTask, c2)
                        : command is PlayerCommandSetVolume c3
                            ? new SetVolumeExecutor(_mainTask, c3)
                            : command is PlayerCommandSetSettingByRs232 c4
                                ? new SetDisplaySettingsExecutor(_mainTask, c4)
                                : command is PlayerCommandSetMonitorInput c5
                                    ? new SetMonitorVideoInputExecutor(_mainTask, c5)
                                    : null
            ;
        }

        /// <summary>
        /// Shared by each branch that forwards a command to the player; the command is passed
        /// through as given.
        /// </summary>
        private SendCommandToPlayerExecutor SendCommandToPlayer(PlayerCommand command) {
            return new SendCommandToPlayerExecutor(_mainTask, command);
        }

        /// <summary>
        /// The one main task handed to each executor this factory creates.
        /// </summary>
        private readonly MainTask _mainTask;
    }
}
