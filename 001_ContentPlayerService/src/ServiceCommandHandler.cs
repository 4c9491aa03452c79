/*
 * Filters and runs a batch of player commands. PerformPlayerCommands passes the batch to
 * PrepareCommandsToExecute, which drops commands already processed or past their expiration,
 * records the rest in the shared DeviceStatus, and moves a reboot to the end. Each remaining
 * command then runs through an executor from CommandExecutorFactory. The result returned for the
 * batch is the last one that was not a success.
 */
using ContentManager.DataModel;
using ContentPlayerService.Commands;
using ContentPlayerService.Properties;
using ZALVATRO.DeviceManagement;
using ZalvaTro.Base;
using static Logging;
using System;
using System.Collections.Generic;

namespace ContentPlayerService
{ 
	internal class ServiceCommandHandler
	{ 
		private readonly ServiceMain _service;

		public ServiceCommandHandler(ServiceMain service)
		{
			_service = service ?? throw new ArgumentNullException(nameof(service));
		}

		private DeviceStatus DeviceStatus => _service.DeviceStatus;
		
		private void CleanDevice(bool notify)
		{
			_service.CleanDevice(notify);
		}

		private ServiceDeploymentManager DeploymentManager => _service.DeploymentManager;

		internal CommandExecutionResult PerformPlayerCommands(IEnumerable<PlayerCommand> commands)
		{
			// Prepare commands for execution.
			IEnumerable<PlayerCommand> commandsToExecute = PrepareCommandsToExecute(commands);

			// Process commands and determine execution result.
			var executionResult = CommandExecutionResult.CreateSuccess();
			var cef = new CommandExecutorFactory(_service);
			foreach (PlayerCommand command in commandsToExecute)
			{
				CommandExecutionResult currentExecutionResult = ExecuteCommand(cef, command);
				// Execution continues past failures. For example, results of Failure, Success,
				// Unknown yield Unknown.
				if (currentExecutionResult.Status != CommandExecutionResultStatus.Success)
				{
					executionResult = currentExecutionResult;
				}
			}
			return executionResult;
		}
		
		private IEnumerable<PlayerCommand> PrepareCommandsToExecute(IEnumerable<PlayerCommand> commands)
		{
			try
			{
				var nowUtc = DateTime.UtcNow;
				PlayerCommand rebootCommand = null;
				var commandsToExecute = new List<PlayerCommand>();
				foreach (PlayerCommand c in commands)
				{
					Logger.Info("Command received: " + c);
					// Every command is checked against the single UtcNow value read before the
					// loop.
					if (!DeviceStatus.HasCommandBeenProcessed(c) && c.ExpirationDate > nowUtc)
					{
						Logger.InfoFormat("Adding command to execute: {0}", c);
						if (c is PlayerCommandReboot)
						{
							// If several reboots arrive, only the last one is kept. Earlier ones
							// are not executed but can still be recorded as processed.
							rebootCommand = c; // Add reboot at the end of the list.
						}
						else
						{
							commandsToExecute.Add(c);
						}
						if (c.HasExpirationDate)
						{
							// Recorded before anything executes, so a command that later fails
							// counts as processed and is skipped if received again. Only commands
							// with an expiration date are recorded.
							DeviceStatus.AddProcessedCommand(new DeviceStatus.ProcessedCommand(c));
						}
					}
				}
				if (rebootCommand != null)
				{
					commandsToExecute.Add(rebootCommand);
				}

				DeviceStatus.CleanExpiredCommands();
				CleanDevice(false); // Was needed by the commands perhaps; don't notify listeners because we're going to add player status to front-end update request later (ContentPlayerServiceRequestListener).

				return commandsToExecute;
			}
			catch (Exception ex)
			{
				Logger.Warn("Error setting status of commands that have been processed.", ex);
				// Rethrown, so PerformPlayerCommands fails before running any command.
				throw;
			}
		}

		private CommandExecutionResult ExecuteCommand(CommandExecutorFactory factory, PlayerCommand command)
		{
			try
			{
				ICommandExecutor executor = factory.CreateExecutor(command);
				// A command with no matching executor yields Unknown, which the caller counts as a
				// non-success.
				return executor == null ? CommandExecutionResult.CreateUnknown() : executor.Execute();
			}
			catch (Exception ex)
			{
				Logger.Error($"Unexpected error processing command \"{command}\".", ex);
				// Turning exceptions into results lets the caller's loop go on to the next
				// command.
				return CommandExecutionResult.CreateFailure(ex);
			}
		}
	}
}
