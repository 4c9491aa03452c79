/*
 * Filters incoming player commands and then handles each one. PrepareCommands drops commands
 * already recorded in DeviceStatus or already expired, records the accepted ones, and keeps only
 * the last reboot, moved to the end. It then calls MainTask.CleanDevice without notification. Each
 * remaining command is either published to other devices, when it carries a device attribute, or
 * run by an executor from CommandExecutorFactory.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ZALVATRO.ContentPlayerTasks.Commands;
using ZalvaTro.Base;
using ZalvaTro.Download.Parsers;
using ZALVATRO.PlayerCache;
using ZALVATRO.DeviceManagement;

namespace ZALVATRO.ContentPlayerTasks;

public class ServiceCommandHandler
{
	private readonly MainTask _mainTask;

	private DeviceStatus DeviceStatus => _mainTask.DeviceStatus;

	public ServiceCommandHandler(MainTask mainTask)
	{
		_mainTask = mainTask ?? throw new ArgumentNullException("mainTask");
	}

	private void CleanDevice(bool notify)
	{
		_mainTask.CleanDevice(notify);
	}

	/// <summary>
	/// Returns the last non-success result, and success when every command succeeds or none remain.
	/// For example, Success, Failure, Unknown, Success yields Unknown. A failing command does not
	/// stop later ones.
	/// </summary>
	public CommandExecutionResult HandleCommands(IEnumerable<PlayerCommand> commands)
	{
		IEnumerable<PlayerCommand> boundedCommands = PrepareCommands(commands);
		CommandExecutionResult commandExecutionResult = CommandExecutionResult.CreateSuccess();
		CommandExecutorFactory factory = new CommandExecutorFactory(_mainTask);
		foreach (PlayerCommand item in boundedCommands)
		{
			CommandExecutionResult result = HandleCommand(item, factory);
			if (result.Status != CommandExecutionResultStatus.Success)
			{
				commandExecutionResult = result;
			}
		}
		return commandExecutionResult;
	}

	private IEnumerable<PlayerCommand> PrepareCommands(IEnumerable<PlayerCommand> commands)
	{
		try
		{
			DateTime utcNow = DateTime.UtcNow;
			PlayerCommand lastPlayerReboot = null;
			List<PlayerCommand> boundedCommands = new List<PlayerCommand>();
			foreach (PlayerCommand command in commands)
			{
				Logging.Logger.Info("Command received: " + command);
				// Expiration is compared against one UTC time captured before the loop, so every
				// command is judged against the same instant.
				if (!DeviceStatus.HasCommandBeenProcessed(command) && command.ExpirationDate > utcNow)
				{
					Logging.Logger.InfoFormat("Adding command to handle: {0}", command);
					// Only the last reboot is kept. Earlier reboots are dropped but are still
					// recorded below when they have an expiration date.
					if (command is PlayerCommandReboot)
					{
						lastPlayerReboot = command;
					}
					else
					{
						boundedCommands.Add(command);
					}
					// Commands without an expiration date are not added to the processed list
					// here.
					if (command.HasExpirationDate)
					{
						DeviceStatus.AddProcessedCommand(new DeviceStatus.ProcessedCommand(command));
					}
				}
			}
			if (lastPlayerReboot != null)
			{
				// The reboot is placed after all other commands so that they run before it.
				boundedCommands.Add(lastPlayerReboot);
			}
			DeviceStatus.CleanExpiredCommands();
			CleanDevice(notify: false);
			return boundedCommands;
		}
		catch (Exception ex)
		{
			Logging.Logger.Warn("Error setting status of commands that have been processed.", ex);
			// Rethrown, so HandleCommands fails as a whole. Processed-command records added before
			// the failure are left in place.
			throw;
		}
	}

	private CommandExecutionResult HandleCommand(PlayerCommand command, CommandExecutorFactory factory)
	{
		try
		{
			// When the command carries a device attribute, the attribute is parsed as a CSV list
			// of device ids and the command is published to them instead of run locally.
			if (command.TryGetDeviceAttribute(out string destinationId))
			{
				return PublishCommand(command, destinationId);
			}
			return ExecuteCommand(command, factory);
		}
		catch (Exception ex)
		{
			Logging.Logger.Error($"Unexpected error handling command \"{command}\".", ex);
			return CommandExecutionResult.CreateFailure(ex);
		}
	}

	private CommandExecutionResult PublishCommand(PlayerCommand command, string deviceAtt)
	{
		IEnumerable<string> deviceIds = CsvDataParser.ParseCsvLine(deviceAtt);
		_mainTask.PublishPlayerCommand(command, deviceIds);
		return CommandExecutionResult.CreateSuccess();
	}

	private CommandExecutionResult ExecuteCommand(PlayerCommand command, CommandExecutorFactory factory)
	{
		ICommandExecutor commandExecutor = factory.CreateExecutor(command);
		if (commandExecutor != null)
		{
			return commandExecutor.Execute();
		}
		// A command with no executor gives an Unknown result, which HandleCommands counts as
		// non-success.
		return CommandExecutionResult.CreateUnknown();
	}
}
