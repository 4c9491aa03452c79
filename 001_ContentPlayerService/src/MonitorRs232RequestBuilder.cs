using ContentManager.DataModel;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using System.Collections.Generic;
using System.Linq;

namespace ContentPlayerService
{
	/// <summary>
	/// Class that provides methods to create monitor information for RS-232 contorl.
	/// </summary>
	public static class MonitorRs232RequestBuilder
	{
		/// <summary>
		/// Creates a display control request for a given device settings.
		/// </summary>
		/// <param name="deviceSettings">The specific device settings.</param>
		/// <param name="deploymentConfigMgr">The deployment configuration manager.</param>
		/// <returns>The monitor settings to use.</returns>
		public static MonitorRs232Request RequestFromDeviceSettings(DeviceSettings deviceSettings, DeploymentConfigurationManager deploymentConfigMgr)
		{
			var displayType = deviceSettings.DisplayType;
			var displayPort = deviceSettings.DisplayPort;
			var displayIds = deviceSettings.DisplayIds;
			return CreateMonitorRs232Request(displayType, displayPort, displayIds, deploymentConfigMgr);
		}

		/// <summary>
		/// Creates a display control request for a given RS-232 command.
		/// </summary>
		/// <param name="command">The specific RS-232 command.</param>
		/// <param name="deploymentConfigMgr">The deployment configuration manager.</param>
		/// <returns>The monitor settings to use.</returns>
		public static MonitorRs232Request RequestFromRs232Command(PlayerCommandRs232 command, DeploymentConfigurationManager deploymentConfigMgr)
		{
			return CreateMonitorRs232Request(command.DisplayType, command.DisplayPort, command.DisplayIds, deploymentConfigMgr);
		}

		/// <summary>
		/// When the current deployment has a machine entry, its display type, port and IDs replace
		/// the passed values. Without one, only the passed type and port are kept.
		/// </summary>
		public static MonitorRs232Request CreateMonitorRs232Request(MachineDisplayType displayType, string displayPort, IEnumerable<uint> displayIds, DeploymentConfigurationManager deploymentConfigMgr)
		{
			DeploymentConfiguration deploymentConfiguration = deploymentConfigMgr.FindConfiguration(null);
			Machine learnedSettings = null;
			if (deploymentConfiguration != null)
			{
				learnedSettings = deploymentConfiguration.Data.FindMachine();
			}
			// Without learned settings the request carries an empty ID list and an empty file
			// name. OpenCustomizableMonitorControl then rejects it with a warning.
			IEnumerable<uint> tempDisplayIds = new List<uint>();
			string configFileName = string.Empty;
			if (learnedSettings != null)
			{
				displayType = learnedSettings.DisplayType;
				displayPort = learnedSettings.DisplayPort;
				// Both branches pass a List<uint>, and the display controller casts
				// request.DisplayIds back to List<uint>.
				tempDisplayIds = learnedSettings.DisplayIds.ToList();
				if (learnedSettings.DisplayConfigUrl != null)
				{
					// Only the URL's path is kept; the controller later combines it with the local
					// content folder.
					configFileName = learnedSettings.DisplayConfigUrl.Path;
				}
			}

			return new MonitorRs232Request(displayType, displayPort, tempDisplayIds, configFileName);
		}

	}

}
