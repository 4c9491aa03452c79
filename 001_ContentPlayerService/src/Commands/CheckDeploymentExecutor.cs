using ContentManager.DataModel;
using static Logging;
using System;

namespace ContentPlayerService.Commands
{
    internal class CheckDeploymentExecutor : CommandGeneralExecutor
    {
        public CheckDeploymentExecutor(ServiceMain service, PlayerCommandGeneral command): base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            // BugZalvaTroCMS-1132 CheckDeployment command really provides a basic "Allow Pull" server level layer. 
            // To avoid a protocol breaking change with a new param in the Komodo service Check() API, 
            // I've added a "Refresh" param that when true will cause a full refresh; a Check() without 
            // a refresh will now be a no-op for remote channels.

            bool cleanAllData = ParameterExists("Refresh") && BooleanParameterValue("Refresh");
            string directory = TargetChannelId;

            // This throws if no configuration or settings match the target channel, so the null
            // check below is never reached in that case.
            DeploymentSettings deploymentSettings = DeploymentSettingsForCommand;
            DeviceSettings deviceSettings = Service.DeviceSettings;
            if (deploymentSettings == null)
            {
                throw new ArgumentException(CommandName + ": no deployent settings for channel \"" + directory + "\".");
            }
            else if (!deploymentSettings.IsRemote && string.IsNullOrEmpty(deviceSettings.ZalvatroCloudChannelId)) // Fixing NPE reported in IM.
            {
                throw new ArgumentException(CommandName + ": channel \"" + directory + "\" does not pull deployments or use Cloud deployments.");
            }

            if (deploymentSettings.IsRemote)
            {
                DeploymentManager.CheckDeployment(directory, cleanAllData, true);
            }
            else
            {
                Logger.Info("CheckDeployment command is not applicable for players using Cloud deployments.");
            }
        }
    }
}
