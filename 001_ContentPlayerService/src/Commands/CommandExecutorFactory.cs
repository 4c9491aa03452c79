/*
 * Turns an incoming command into the executor object that will carry it out, choosing the executor
 * class from the command's runtime type and, for general commands, from its name. Both public
 * entry points end in CreateExecutorInternal: a raw message is first rebuilt as a PlayerCommand,
 * and every command then passes through attribute decryption before any type test. RS-232 display
 * commands and general commands go to their own dispatch methods. A few commands are wrapped in
 * SendCommandToPlayerExecutor so they are forwarded to the player instead of being handled in the
 * service. Every executor receives the same ServiceMain instance held by the factory, and a
 * command that matches nothing yields null.
 */
using System;
using ContentManager.DataModel;
using ZALVATRO.DeviceManagement;

namespace ContentPlayerService.Commands
{
    internal class CommandExecutorFactory : ICommandExecutorFactory
    {
        /// <summary>
        /// Service handed to every executor built here. The factory keeps no other state, so one
        /// instance can build executors for many commands.
        /// </summary>
        private readonly ServiceMain _service;
        private DeviceSettings DeviceSettings {  get { return _service.DeviceSettings; } }
        private ZalvaTro.ContentPlayerShared.DeploymentManagement.DeploymentConfigurationManager DeploymentConfigurationManager { get { return _service.DeploymentConfigurationManager; } }
        private ServiceDeploymentManager DeploymentManager { get { return _service.DeploymentManager; } }
        private IDisplayControl DisplayControl { get { return _service.DisplayControl; } }

        public CommandExecutorFactory(ServiceMain service)
        {
            _service = service;
        }
        
        /// <summary>
        /// Rebuilds a PlayerCommand from the message's name and attributes, with the default
        /// internal time-to-live and receivingEndpointMustDecrypt set to true, then dispatches it
        /// like any other command. Which executor comes back therefore depends on the PlayerCommand
        /// subtype that CreatePlayerCommand produces for that name.
        /// </summary>
        public ICommandExecutor CreateExecutor(PlayerCommandMessage message)
        {
            var command = PlayerCommand.CreatePlayerCommand(
                message.CommandName,
                PlayerCommandMetadata.DefaultInternalTimeToLive,
                message.Attributes,
                receivingEndpointMustDecrypt: true);
            return CreateExecutor(command);
        }

        public ICommandExecutor CreateExecutor(PlayerCommand command)
        {
            return CreateExecutorInternal(command);
        }
        
        /// <summary>
        /// Tests run top to bottom and the first matching type wins, so a subclass must be tested
        /// before any base class it derives from. For example, the RS-232 display commands all
        /// derive from PlayerCommandRs232 and are sorted further in CreateExecutorForRs232Command.
        /// A null command throws ArgumentNullException, and a command of an unlisted type returns
        /// null.
        /// </summary>
        private ICommandExecutor CreateExecutorInternal(PlayerCommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            // This call runs before the type checks, so every executor, including those that only
            // forward the command to the player, works with the command as it stands after
            // DecryptAttributes.
            PlayerCommand.DecryptAttributes(command);
            if (command is PlayerCommandDisableAutoDisplayPower)
            {
                return new DisableAutoDisplayPowerExecutor(_service, (PlayerCommandDisableAutoDisplayPower)command);
            }
            if (command is PlayerCommandEnableAutoDisplayPower)
            {
                return new EnableAutoDisplayPowerExecutor(_service, (PlayerCommandEnableAutoDisplayPower)command);
            }
            if (command is PlayerCommandDisableAutoReboot)
            {
                return new DisableAutoRebootExecutor(_service, (PlayerCommandDisableAutoReboot)command);
            }
            if (command is PlayerCommandEnableAutoReboot)
            {
                return new EnableAutoRebootExecutor(_service, (PlayerCommandEnableAutoReboot)command);
            }
            if (command is PlayerCommandDisableCheckForUpdate)
            {
                return new DisableCheckForSoftwareUpdateExecutor(_service, (PlayerCommandDisableCheckForUpdate)command);
            }
            if (command is PlayerCommandEnableCheckForUpdate)
            {
                return new EnableCheckForSoftwareUpdateExecutor(_service, (PlayerCommandEnableCheckForUpdate)command);
            }
            // Any PlayerCommandRs232 ends here. If it is none of the five subtypes known to
            // CreateExecutorForRs232Command, null is returned at once, and the later checks, such
            // as PlayerCommandReboot, are never tried for it.
            if (command is PlayerCommandRs232)
            {
                return CreateExecutorForRs232Command((PlayerCommandRs232)command);
            }
            if (command is PlayerCommandReboot)
            {
                return new RebootExecutor(_service, (PlayerCommandReboot)command);
            }
            if (command is PlayerCommandSetAutoRebootTime)
            {
                return new SetAutoRebootTimeExecutor(_service, (PlayerCommandSetAutoRebootTime)command);
            }
            if (command is PlayerCommandSetCheckForUpdateTime)
            {
                return new SetCheckForSoftareUpdateTimeExecutor(_service, (PlayerCommandSetCheckForUpdateTime)command);
            }
            if (command is PlayerCommandSetDisplayOffEnd)
            {
                return new SetDisplayOffEndExecutor(_service, (PlayerCommandSetDisplayOffEnd)command);
            }
            if (command is PlayerCommandSetDisplayOffStart)
            {
                return new SetDisplayOffStartExecutor(_service, (PlayerCommandSetDisplayOffStart)command);
            }
            if (command is PlayerCommandRefreshStatus)
            {
                return new RefreshStatusExecutor(_service, (PlayerCommandRefreshStatus)command);
            }
            if (command is PlayerCommandSetTickerMetrics)
            {
                return new SetTickerMetricsExecutor(_service, (PlayerCommandSetTickerMetrics)command);
            }
            if (command is PlayerCommandSetConfigurationHotSpot)
            {
                return new SetConfigurationHotSpotExecutor(_service, (PlayerCommandSetConfigurationHotSpot)command);
            }
            if (command is PlayerCommandSetAccessCode)
            {
                return new SetAccessCodeExecutor(_service, (PlayerCommandSetAccessCode)command);
            }
            if (command is PlayerCommandRenewLicense)
            {
                return new RenewLegacyLicenseExecutor(_service, (PlayerCommandRenewLicense)command);
            }
            if (command is PlayerCommandCheckForUpdate)
            {
                return new CheckForSoftwareUpdateExecutor(_service, (PlayerCommandCheckForUpdate)command);
            }
            if (command is PlayerCommandOverrideChannel)
            {
                return new OverrideChannelExecutor(_service, (PlayerCommandOverrideChannel)command);
            }
            if (command is PlayerCommandUpdateProgressiveData)
            {
                return new UpdateProgressiveDataExecutor(_service, (PlayerCommandUpdateProgressiveData)command);
            }
            if (command is PlayerCommandSendLogs)
            {
                return new UploadLogsExecutor(_service, (PlayerCommandSendLogs)command);
            }
            // Reader id commands are not executed in the service; they are forwarded unchanged to
            // the player. This check comes before the PlayerCommandGeneral branch, so it takes
            // precedence if that type derives from PlayerCommandGeneral.
            if (command is PlayerCommandSendReaderId)
            {
                return SendCommandToPlayer(command);
            }
            // General commands carry their meaning in CommandName rather than in their type, so
            // they get a second, name-based dispatch.
            if (command is PlayerCommandGeneral)
            {
                return CreateExecutorForPlayerCommandGeneral((PlayerCommandGeneral)command);
            }

            return null;
        }

        /// <summary>
        /// The switch compares names with ordinal, case-sensitive string equality, so "stopplayer",
        /// or a name with extra spaces, matches no case; such names and a null CommandName fall
        /// through to return null. Four names (StopPlayer, UploadScreenshot, RunScript,
        /// SetVariable) are forwarded to the player, and each other name gets its own executor
        /// built on the general command.
        /// </summary>
        private ICommandExecutor CreateExecutorForPlayerCommandGeneral(PlayerCommandGeneral command)
        {
            switch (command.CommandName)
            {
                case "StopPlayer":
                    return SendCommandToPlayer(command);
                case "AutoCalibrateDisplay":
                    return new AutoAdjustDisplayExecutor(_service, command);
                case "SetSoftwareUpdateLocation":
                    return new SetSoftwareUpdateLocationExecutor(_service, command);
                case "SetDeploymentPollingInterval":
                    return new SetDeploymentPollingIntervalExecutor(_service, command);
                case "ConfigureDeploymentProperties":
                    return new ConfigureDeploymentPropertiesExecutor(_service, command);
                case "StoreData":
                    return new StoreDataExecutor(_service, command);
                case "UploadStatus":
                    return new UploadStatusExecutor(_service, command);
                case "SetStatusUploadInterval":
                    return new SetStatusUploadIntervalExecutor(_service, command);
                case "ConfigureLogScreenshot":
                    return new ConfigureLogScreenshotExecutor(_service, command);
                case "ConfigureCommandPolling":
                    return new ConfigureCommandPollingExecutor(_service, command);
                case "ConfigureUploadLogs":
                    return new ConfigureUploadLogsExecutor(_service, command);
                case "ConfigurePlaylogUploadInterval":
                    return new ConfigurePlaylogUploadIntervalExecutor(_service, command);
                case "ConfigureUploadScreenshot":
                    return new ConfigureUploadScreenshotExecutor(_service, command);
                case "SetHotSpots":
                    return new SetHotSpotsExecutor(_service, command);
                case "UploadScreenshot":
                    return SendCommandToPlayer(command);
                case "RunScript":
                    return SendCommandToPlayer(command);
                case "CheckDeployment":
                    return new CheckDeploymentExecutor(_service, command);
                case "ConfigureMulticast":
                    return new ConfigureMulticastExecutor(_service, command);
                case "ConfigureWatchMemoryUsage":
                    return new ConfigureWatchMemoryUsageExecutor(_service, command);
                case "ConfigurePlayerRestart":
                    return new ConfigurePlayerRestartExecutor(_service, command);
                case "RestartPlayer":
                    return new RestartPlayerExecutor(_service, command);
                case "SendInstallerParameters":
                    return new SendInstallerParametersExecutor(_service, command);
                case "ClearCache":
                    return new ClearCacheExecutor(_service, command);
                case "DeletePersistentVariables":
                    return new DeletePersistentVariablesExecutor(_service, command);
                case "SetVariable":
                    return SendCommandToPlayer(command);
                case "ActivateCloudLicense":
                    return new ActivateCloudLicenseExecutor(_service, command);
                case "SendLogsToCloud":
                    return new SendLogsToCloudExecutor(_service, command);
                case "EnableSocketRequest":
                    return new EnableSocketRequestExecutor(_service, command);
                case "DisableSocketRequest":
                    return new DisableSocketRequestExecutor(_service, command);
                case "ClearLogs":
                    return new ClearLogsExecutor(_service, command);
                case "EnableResizeWorkaround":
                    return new EnableResizeWorkaroundExecutor(_service, command);
                case "DisableResizeWorkaround":
                    return new DisableResizeWorkaroundExecutor(_service, command);
                case "EnableClippingWorkaround":
                    return new EnableClippingWorkaroundExecutor(_service, command);
                case "DisableClippingWorkaround":
                    return new DisableClippingWorkaroundExecutor(_service, command);
            }

            return null;
        }

        /// <summary>
        /// Sorts RS-232 commands by subtype. The return type lets any executor derived from
        /// CommandExecutor&lt;PlayerCommandRs232&gt;, such as the Rs232CommandExecutor&lt;T&gt;
        /// subclasses, be returned. An RS-232 command of any other subtype yields null.
        /// </summary>
        private CommandExecutor<PlayerCommandRs232> CreateExecutorForRs232Command(PlayerCommandRs232 command)
        {
            if (command is PlayerCommandDisplayOff)
            {
                return new DisplayOffExecutor(_service, (PlayerCommandDisplayOff)command);
            }

            if (command is PlayerCommandDisplayOn)
            {
                return new DisplayOnExecutor(_service, (PlayerCommandDisplayOn)command);
            }

            if (command is PlayerCommandSetVolume)
            {
                return new SetVolumeExecutor(_service, (PlayerCommandSetVolume)command);
            }

            if (command is PlayerCommandSetSettingByRs232)
            {
                return new SetDisplaySettingsExecutor(_service, (PlayerCommandSetSettingByRs232)command);
            }

            if (command is PlayerCommandSetMonitorInput)
            {
                return new SetMonitorVideoInputExecutor(_service, (PlayerCommandSetMonitorInput)command);
            }

            return null;
        }

        private string CommandName(PlayerCommand command)
        {
            return PlayerCommand.GetCommandName(command);
        }

        /// <summary>
        /// Wraps the command, whatever its type, in an executor whose work is to pass the command
        /// on to the service's listeners asynchronously.
        /// </summary>
        private SendCommandToPlayerExecutor SendCommandToPlayer(PlayerCommand command)
        {
            return new SendCommandToPlayerExecutor(_service, command);
        }
    }
}
