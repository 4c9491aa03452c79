/*
 * Turns on automatic display power management after copying the command's display type, port and
 * ids into the device settings.
 */
using System.Linq;

namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class EnableAutoDisplayPowerExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandEnableAutoDisplayPower>
  {
    public EnableAutoDisplayPowerExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandEnableAutoDisplayPower command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      DeviceSettings.DisplayType = Command.DisplayType;
      DeviceSettings.DisplayPort = Command.DisplayPort;
      // Null ids become a one-element array holding 0; ids that are given are copied into a new
      // array.
      DeviceSettings.DisplayIds = Command.DisplayIds != null ? Command.DisplayIds.ToArray() : new uint[1];
      DeviceSettings.IsDisplayPowerManaged = true;
    }
  }
}
