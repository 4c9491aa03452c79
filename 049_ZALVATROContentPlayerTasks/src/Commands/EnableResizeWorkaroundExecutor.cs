/*
 * Enables the resize workaround and records which rule it follows, optionally only on hardware
 * that the main task reports as problematic. CheckHardware works as in the clipping command: only
 * a value that parses as true limits the change to problematic hardware. The Rule parameter is
 * checked by RuleFromParameters, and both settings are written together only when ShouldExecute
 * holds.
 */
using System;

namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class EnableResizeWorkaroundExecutor : CommandGeneralExecutor
  {
    private const string CommandName = nameof(EnableResizeWorkaroundExecutor);
    private const string CheckHardwareParameterName = "CheckHardware";
    private const bool CheckHardwareParameterDefaultValue = false;
    private const string RuleParameterName = "Rule";
    private const string FirstVideoRuleName = "FirstVideo";
    private const string StartupRuleName = "Startup";

    public EnableResizeWorkaroundExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      if (ShouldExecute)
      {
        MainTask.DeviceSettings.IsResizeWorkaroundEnabled = true;
        MainTask.DeviceSettings.ResizeWorkaroundRule = RuleFromParameters();
      }
    }

    private bool ShouldExecute => !WantCheckHardware || MainTask.IsRunningOnProblematicHardware;

    private bool WantCheckHardware
    {
      get
      {
        string checkHardware;
        if (TryGetParameterValue("CheckHardware", out checkHardware))
        {
          bool wantCheck;
          // bool.TryParse accepts "true" or "false" in any casing; any other value logs a warning
          // and falls back to false.
          if (bool.TryParse(checkHardware, out wantCheck)) return wantCheck;

          Logging.Logger.Warn($"{CommandName}: invalid {CheckHardwareParameterName} value \"{checkHardware}\". Defaulting to {CheckHardwareParameterDefaultValue}");
          return false;
        }
        return false;
      }
    }

    /// <summary>
    /// Returns FirstVideo when Rule is missing or matches neither name, ignoring case. A valid
    /// value is returned with its given casing, so "startup" stays "startup".
    /// </summary>
    private string RuleFromParameters()
    {
      string rule;
      if (TryGetParameterValue("Rule", out rule))
      {
        if (!StringComparer.OrdinalIgnoreCase.Equals(rule, FirstVideoRuleName) && !StringComparer.OrdinalIgnoreCase.Equals(rule, StartupRuleName))
        {
          Logging.Logger.Warn($"{CommandName}: invalid {RuleParameterName} value \"{rule}\". Defaulting to {FirstVideoRuleName}");
          rule = FirstVideoRuleName;
        }
      }
      else rule = FirstVideoRuleName;
      return rule;
    }
  }
}
