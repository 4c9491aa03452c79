/*
 * Writes the Parameters value to the installer command-line file, creating the installer data
 * directory first when it does not exist.
 */
using System;
using ContentManager.Util;

namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SendInstallerParametersExecutor : CommandGeneralExecutor
  {
    public SendInstallerParametersExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      // Any exception, whether from reading the parameter or from file IO, is logged and
      // swallowed, so the command itself does not fail.
      try
      {
        var parameters = ParameterValue("Parameters");
        if (!System.IO.Directory.Exists(Paths.InstallerDataPath)) System.IO.Directory.CreateDirectory(Paths.InstallerDataPath);
        System.IO.File.WriteAllText(Paths.InstallerCommandLinePath, parameters);
      }
      catch (Exception ex)
      {
        Logging.Logger.Error("SendInstallerParametersExecutor: failed to write parameters to file: " + ex.Message + ".");
      }
    }
  }
}
