/*
 * Sends one generic RS-232 setting to the display. The setting and value come from the command
 * attribute whose key is not DisplayType, DisplayPort or DisplayIds.
 */
using System.Collections.Generic;

namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SetDisplaySettingsExecutor : Rs232CommandExecutor<ContentManager.DataModel.PlayerCommandSetSettingByRs232>
  {
    public SetDisplaySettingsExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandSetSettingByRs232 command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      const string
        displayType = "DisplayType",
        displayPort = "DisplayPort",
        displayIds = "DisplayIds";
      var setting = string.Empty;
      var value = string.Empty;
      var knownParameters = new List<string> { displayType, displayPort, displayIds };
      // If there are several unknown keys, the last one enumerated wins. If there are none, an
      // empty setting and an empty value are sent to HandleGenericRs232Command.
      foreach (var key in Command.Attributes.Keys)
      {
        if (!knownParameters.Contains(key))
        {
          setting = key;
          value = Command.Attributes[key];
        }
      }
      DisplayControl.HandleGenericRs232Command(Request, setting, value);
    }
  }
}
