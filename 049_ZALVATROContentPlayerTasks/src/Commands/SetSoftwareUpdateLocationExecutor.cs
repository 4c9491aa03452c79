/*
 * Sets where software updates are fetched from by parsing the Path parameter as SFTP connection
 * properties. An unparsable path throws ArgumentException and leaves the current setting in place.
 */
using System;
using ContentManager.DataModel;

namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SetSoftwareUpdateLocationExecutor : CommandGeneralExecutor
  {
    public SetSoftwareUpdateLocationExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      var path = ParameterValue("Path");
      // An empty path clears the update location instead of failing.
      if (string.IsNullOrEmpty(path))
      {
        DeviceSettings.SoftwareUpdateConnectionProperties = null;
        return;
      }

      SftpConnectionProperties connection;
      if (!SftpConnectionProperties.TryParse(path, out connection)) throw new ArgumentException("Didn't understand path \"" + path + "\".");

      // The optional UserName and Password parameters overwrite whatever TryParse put into the
      // connection.
      string user;
      if (TryGetParameterValue("UserName", out user)) connection.Username = user;
      string password;
      if (TryGetParameterValue("Password", out password)) connection.Password = password;

      DeviceSettings.SoftwareUpdateConnectionProperties = connection;
    }
  }
}
