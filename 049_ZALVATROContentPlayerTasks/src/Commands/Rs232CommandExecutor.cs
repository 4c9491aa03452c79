/*
 * Base class for commands sent to a monitor over RS-232. The constructor builds one
 * MonitorRs232Request from the command's display type, port and ids plus the device and deployment
 * settings. TypedCommand casts Command to T.
 */
using ContentManager.DataModel;

namespace ZALVATRO.ContentPlayerTasks.Commands
{
   internal abstract class Rs232CommandExecutor<T> : CommandExecutor<PlayerCommandRs232> where T : PlayerCommandRs232
  {
    public Rs232CommandExecutor(MainTask mainTask, PlayerCommandRs232 command) : base(mainTask, command)
    {
      Request = new MonitorRs232Request(Command.DisplayType, Command.DisplayPort, Command.DisplayIds, DeviceSettings, DeploymentConfigurationManager);
    }

    protected MonitorRs232Request Request { get; }

    protected T TypedCommand => (T)Command;
  }
}
