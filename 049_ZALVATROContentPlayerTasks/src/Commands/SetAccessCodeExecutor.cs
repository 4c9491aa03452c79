/*
 * Sets the command's access code on the settings of every profile in TargetProfiles. When
 * TargetProfiles is null or empty, it logs an error with MatchFailedText and changes nothing.
 */
using System.Linq;

namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SetAccessCodeExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandSetAccessCode>
  {
    public SetAccessCodeExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandSetAccessCode command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      var profiles = TargetProfiles;
      if (profiles != null && profiles.Any())
      {
        var accessCode = Command.AccessCode;
        foreach (var kvp in profiles) kvp.Value.Settings.AccessCode = accessCode;
      }
      else Logging.Logger.Error("PlayerCommandSetAccessCode: " + MatchFailedText + ". Ignoring.");
    }
  }
}
