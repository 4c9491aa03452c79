/*
 * Applies a save-settings service request in three stages, then gathers the results into one
 * PlayerRequestUpdateSettings sent to listeners. The stages are device settings, then deployment
 * configurations, then per-profile settings. Each stage skips its part when the matching request
 * field is null. All state lives on the MainTask, and the properties here read through to it on
 * every access. Between the stages and the send, MainTask.CleanSettings runs with cloud
 * notification on and player notification off. The player instead receives the aggregated request
 * built at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.ContentPlayerShared.IPC;
using ContentManager.Util;

namespace ZALVATRO.ContentPlayerTasks;

internal class SaveSettingsRequestProcessor
{
	private readonly MainTask _mainTask;

	private DeploymentConfigurationManager DeploymentConfigurationManager => _mainTask.DeploymentConfigurationManager;

	private ServiceDeploymentManager DeploymentManager => _mainTask.DeploymentManager;

	private DeviceSettings DeviceSettings => _mainTask.DeviceSettings;

	private DeviceStatus DeviceStatus => _mainTask.DeviceStatus;

	public SaveSettingsRequestProcessor(MainTask mainTask)
	{
		_mainTask = mainTask ?? throw new ArgumentNullException("mainTask");
	}

	private ProfileSettings ProfileSettingsFor(string profileName)
	{
		return _mainTask.ProfileSettingsFor(profileName);
	}

	private ProfileStatus ProfileStatusFor(string profileName)
	{
		return _mainTask.ProfileStatusFor(profileName);
	}

	public void Execute(ServiceRequestSaveSettings serviceRequest)
	{
		PlayerRequestUpdateSettings playerRequest = new PlayerRequestUpdateSettings();
		bool deviceSettingsChanged = ProcessDevice(serviceRequest);
		ProcessDeployment(serviceRequest, playerRequest);
		List<ProfileUpdate> profileUpdates = ProcessProfile(serviceRequest);
		// True when any updated profile's name is the default profile according to
		// Paths.IsDefaultProfile.
		bool newActiveProfile = profileUpdates.Any((ProfileUpdate pu) => Paths.IsDefaultProfile(pu.ProfileName));
		_mainTask.CleanSettings(deviceSettingsChanged, newActiveProfile, null, notifyCloud: true, notifyPlayer: false);
		// Device settings and status are attached only when the request carried device settings.
		// They are read after CleanSettings, so the player gets the state as it stands after that
		// call.
		if (deviceSettingsChanged)
		{
			playerRequest.DeviceSettings = DeviceSettings;
			playerRequest.DeviceStatus = DeviceStatus;
		}
		if (profileUpdates.Any())
		{
			playerRequest.Profiles = profileUpdates.ToArray();
		}
		// The call is not awaited, so Execute returns before listeners answer.
		_mainTask.SendRequestToListenersAsync<PlayerResponseSuccess>(playerRequest);
	}

	/// <summary>
	/// Returns whether the request carried device settings. When it did, they are copied with
	/// Assign into the settings object that DeviceSettingsUpdate passes to the delegate, with
	/// WantRemoveShare carried along.
	/// </summary>
	private bool ProcessDevice(ServiceRequestSaveSettings request)
	{
		bool result = request.DeviceSettings != null;
		if (result)
		{
			new DeviceSettingsUpdate(_mainTask)
			{
				WantRemoveShare = request.WantRemoveShare
			}.Execute(delegate(DeviceSettings sourceSettings)
			{
				sourceSettings.Assign(request.DeviceSettings);
			});
		}
		return result;
	}

	private void ProcessDeployment(ServiceRequestSaveSettings serviceRequest, PlayerRequestUpdateSettings playerRequest)
	{
		if (serviceRequest.DeploymentSettings != null)
		{
			foreach (SerializableKeyValuePair<string, DeploymentSettings> deploymentSetting in serviceRequest.DeploymentSettings)
			{
				DeploymentManager.UpdateOrCreateConfiguration(deploymentSetting.Key, deploymentSetting.Value);
			}
			// The player receives every configuration the manager holds, not only those named in
			// this request.
			playerRequest.DeploymentConfigurations = DeploymentConfigurationManager.AllConfigurations.ToArray();
		}
	}

	private List<ProfileUpdate> ProcessProfile(ServiceRequestSaveSettings serviceRequest)
	{
		List<ProfileUpdate> updates = new List<ProfileUpdate>();
		if (serviceRequest.ProfileSettings != null)
		{
			foreach (SerializableKeyValuePair<string, ProfileSettings> profileSetting in serviceRequest.ProfileSettings)
			{
				string profileName = profileSetting.Key;
				ProfileSettings settings = profileSetting.Value;
				// The profile, log and log-upload directories are created for each profile in the
				// request before SetProfile runs.
				IO.EnsureDirectoryExists(Paths.LocalProfilePath(profileName));
				IO.EnsureDirectoryExists(Paths.LocalContentPlayerProfileLogPath(profileName));
				IO.EnsureDirectoryExists(Paths.LocalContentPlayerProfileLogUploadPath(profileName));
				// SetProfile reports through deploymentConfigurationChanged whether the profile
				// change altered its deployment configuration.
				_mainTask.SetProfile(profileName, settings, null, inheritDirty: false, out var deploymentConfigurationChanged);
				ProfileUpdate update = new ProfileUpdate
				{
					ProfileName = profileName,
					Settings = ProfileSettingsFor(profileName),
					Status = ProfileStatusFor(profileName)
				};
				if (deploymentConfigurationChanged)
				{
					// The active configuration is looked up with the profile's ChannelOverride.
					// That value is null when ProfileSettingsFor returns null.
					DeploymentConfiguration config = DeploymentConfigurationManager.ActiveDeploymentConfiguration(ProfileSettingsFor(profileName)?.ChannelOverride);
					if (config == null)
					{
						// A missing configuration is only logged. The update is still added, just
						// without an ActiveConfigurationChangeRequest.
						Logging.Logger.Error("ServiceRequestSaveSettings: Profile manager indicated a new configuration, but deployment manager did not provide one.");
					}
					else
					{
						update.ActiveConfigurationChangeRequest = MainTask.CreateActiveConfigurationChangedRequest(config.Data, profileName);
					}
				}
				updates.Add(update);
			}
		}
		return updates;
	}
}
