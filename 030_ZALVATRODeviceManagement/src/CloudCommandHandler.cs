using System;
using System.Threading.Tasks;

namespace ZALVATRO.DeviceManagement;

/// <summary>
/// Receives a single command from the cloud to execute on this player and provides status updates to the cloud about
/// the result of that execution
/// </summary>
/// <remarks>
/// Status updates consist of a confirmation message when the command is first identified, and a result message when the
/// command's execution is complete. There is always at least one status update to the cloud unless the command cannot
/// be identified in the first place.
/// </remarks>
internal class CloudCommandHandler {
    private readonly PlayerCommandMessage _commandMessage;
    private readonly CloudClient _cloudClient;

    public CloudCommandHandler(PlayerCommandMessage commandMessage, CloudClient cloudClient) {
        _commandMessage = commandMessage ?? throw new ArgumentNullException(nameof(commandMessage));
        _cloudClient = cloudClient ?? throw new ArgumentNullException(nameof(cloudClient));
    }

    /// <summary>
    /// Performs the execution of the command and the status updates to the cloud
    /// </summary>
    public void Execute() {
        ICommandExecutor? executor = CreateExecutor();
        if (executor != null) {
            // The Task is not awaited, so the CONFIRMED and result reports may be in flight
            // together and their failures are not observed here.
            ReportConfirmedStatus();
            ExecuteCommand(executor);
        }
    }

    private Task ReportConfirmedStatus() {
        return ReportStatus("CONFIRMED", null);
    }

    private ICommandExecutor? CreateExecutor() {
        try {
            return _cloudClient.CreateExecutor(_commandMessage);
        } catch (Exception ex) {
            // A failure to create the executor is reported as UNKNOWN with the exception message,
            // and the command is not run.
            ReportStatus(CommandExecutionResultStatus.Unknown, ex.Message);
            return null;
        }
    }

    private void ExecuteCommand(ICommandExecutor executor) {
        CommandExecutionResult result;

        try {
            // An executor exception becomes a failure result, so a final status is still sent.
            result = executor.Execute();
        } catch (Exception ex) {
            Logging.Logger.Error($"{nameof(CloudCommandHandler)}: Unexpected error executing command.", ex);
            result = CommandExecutionResult.CreateFailure(ex);
        }

        ReportStatus(result.Status, result.Message);
    }

    private Task ReportStatus(CommandExecutionResultStatus status, string? message) {
        return ReportStatus(StatusText(status), message);
    }

    private Task ReportStatus(string statusText, string? message) {
        return _cloudClient.SendCommandStatus(statusText, message, _commandMessage.RequestId,
            _commandMessage.EventId, _commandMessage.CommandName);
    }

    /// <summary>
    /// Only these three values are mapped; any other value throws.
    /// </summary>
    private static string StatusText(CommandExecutionResultStatus status) {
        return status switch {
            CommandExecutionResultStatus.Fail => "FAIL",
            CommandExecutionResultStatus.Success => "SUCCESS",
            CommandExecutionResultStatus.Unknown => "UNKNOWN",
            _ => throw new ArgumentException($"Unknown {nameof(CommandExecutionResultStatus)} value: {status}")
        };
    }
}
