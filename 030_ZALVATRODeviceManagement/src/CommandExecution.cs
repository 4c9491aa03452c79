namespace ZALVATRO.DeviceManagement;

/// <summary>
/// Makes the executor for a command the cloud sent; the player service supplies it.
/// </summary>
public interface ICommandExecutorFactory
{
    ICommandExecutor CreateExecutor(PlayerCommandMessage message);
}

public interface ICommandExecutor
{
    CommandExecutionResult Execute();
}

public enum CommandExecutionResultStatus
{
    Success,
    Fail,
    Unknown
}

/// <summary>
/// The outcome of a command, reported back to the cloud as its status and message.
/// </summary>
public class CommandExecutionResult
{
    private CommandExecutionResult(CommandExecutionResultStatus status, string? message)
    {
        Status = status;
        Message = message;
    }

    public CommandExecutionResultStatus Status { get; }

    public string? Message { get; }

    public static CommandExecutionResult CreateSuccess() => new(CommandExecutionResultStatus.Success, null);

    public static CommandExecutionResult CreateFailure(Exception ex) => new(CommandExecutionResultStatus.Fail, ex?.Message);

    public static CommandExecutionResult CreateUnknown() => new(CommandExecutionResultStatus.Unknown, null);
}
