/*
 * Applies one save-settings request to the shared service state and tells listeners what changed.
 * Execute applies device settings, then deployment configurations, then per-profile settings, runs
 * one cleanup pass, and sends a single update request. The update request is created first so
 * ProcessDeployment can fill it in directly, while the device and profile steps return values that
 * Execute attaches afterwards. The private properties read through to the ServiceMain on each
 * access, so each step sees what earlier steps left there.
 */
using ContentManager.DataModel;
using ContentPlayerService.Commands;
using ContentPlayerService.Properties;
using ZALVATRO.DeviceManagement;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.ContentPlayerShared.IPC;
using static Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using ContentManager.Util;

namespace ContentPlayerService
{
	internal class SaveSettingsRequestProcessor
	{
		private readonly ServiceMain _service;

		public SaveSettingsRequestProcessor(ServiceMain service)
		{
			_service = service ?? throw new ArgumentNullException(nameof(service));
		}

		private DeploymentConfigurationManager DeploymentConfigurationManager => _service.DeploymentConfigurationManager;
		private ServiceDeploymentManager DeploymentManager => _service.DeploymentManager;
		private DeviceSettings DeviceSettings => _service.DeviceSettings;
		private DeviceStatus DeviceStatus => _service.DeviceStatus;

		private ProfileSettings ProfileSettingsFor(string profileName)
		{
			return _service.ProfileSettingsFor(profileName);
		}

		private ProfileStatus ProfileStatusFor(string profileName)
		{
			return _service.ProfileStatusFor(profileName);
		}

		public void Execute(ServiceRequestSaveSettings serviceRequest)
		{
			// Prepare player request for response.
			var playerRequest = new PlayerRequestUpdateSettings();

			// Make updates.
			bool deviceUpdated = ProcessDevice(serviceRequest);
			// Runs before ProcessProfile, which looks up the active deployment configuration for
			// each profile whose settings changed.
			ProcessDeployment(serviceRequest, playerRequest);

			List<ProfileUpdate> profileUpdates = ProcessProfile(serviceRequest);

			// Clean up.
			bool mayAffectDefaultProfile = profileUpdates.Any(pu => Paths.IsDefaultProfile(pu.ProfileName)); // Check to see if a change is targeting the default profile.
			// Cleanup runs once after all updates. Its first two flags say whether device settings
			// were replaced and whether any updated profile is the default one, so a request
			// touching only a non-default profile passes false, false.
			_service.CleanSettings(deviceUpdated, mayAffectDefaultProfile, null, true, false);

			// Respond with any updated settings to the player.
			if (deviceUpdated)
			{
				// Read back after CleanSettings, so the player gets the values as cleanup left
				// them.
				playerRequest.DeviceSettings = DeviceSettings;
				playerRequest.DeviceStatus = DeviceStatus; // Because DeviceSettings.SharePassword may have changed.
			}
			// Profiles stays unset, rather than an empty array, when the request named no
			// profiles.
			if (profileUpdates.Any())
			{
				playerRequest.Profiles = profileUpdates.ToArray();
			}
			// The returned value is neither awaited nor checked here.
			_service.SendRequestToListenersAsync<PlayerResponseSuccess>(playerRequest);
		}

		private bool ProcessDevice(ServiceRequestSaveSettings request)
		{
			// False here also keeps Execute from sending device settings and status to the player.
			bool processed = (request.DeviceSettings != null); // Don't reset all device settings for a profile-only deployment.
			
			if (processed)
			{
				// DeviceSettingsUpdate supplies the current settings to the lambda, which
				// overwrites them with the request's values. The share-removal flag is passed
				// through unchanged.
				var sdu = new DeviceSettingsUpdate(_service) { WantRemoveShare = request.WantRemoveShare };
				sdu.Execute(
					sourceSettings => sourceSettings.Assign(request.DeviceSettings)
				);
            }

			return processed;
		}

		private void ProcessDeployment(ServiceRequestSaveSettings serviceRequest, PlayerRequestUpdateSettings playerRequest)
		{
			if (serviceRequest.DeploymentSettings != null)
			{
				foreach (var pair in serviceRequest.DeploymentSettings)
				{
					// Each key and value pair goes to the deployment manager in the dictionary's
					// enumeration order.
					DeploymentManager.UpdateOrCreateConfiguration(pair.Key, pair.Value);
				}
				// The player gets every configuration the manager holds, not just the changed
				// ones. This happens whenever the dictionary is present, even if it is empty.
				playerRequest.DeploymentConfigurations = DeploymentConfigurationManager.AllConfigurations.ToArray();
			}
		}

		[SuppressMessage("Style", "IDE0066:Convert switch statement to expression", Justification = "<Pending>")]
		private List<ProfileUpdate> ProcessProfile(ServiceRequestSaveSettings serviceRequest)
		{
			// Never returns null. The list is empty when the request has no profile settings, so
			// Execute can call Any on it directly.
			var profileUpdates = new List<ProfileUpdate>();
			if (serviceRequest.ProfileSettings != null)
			{
				foreach (var pair in serviceRequest.ProfileSettings)
				{
					string profileName = pair.Key;
					ProfileSettings profileSettings = pair.Value;

					// Create profile sub-directories if necessary.
					IO.EnsureDirectoryExists(Paths.LocalProfilePath(profileName));
					// The profile's folders are created before SetProfile runs.
					IO.EnsureDirectoryExists(Paths.LocalContentPlayerProfileLogPath(profileName));
                    IO.EnsureDirectoryExists(Paths.LocalContentPlayerProfileLogUploadPath(profileName));

                    // Set new profile settings.
                    _service.SetProfile(profileName, profileSettings, null, false, out bool profileChanged);

					// Add to player request.
					var profileUpdate = new ProfileUpdate()
					{
						ProfileName = profileName,
						Settings = ProfileSettingsFor(profileName),
						Status = ProfileStatusFor(profileName),
					};

					// Settings and Status above are read back from the service after SetProfile,
					// not taken from the request. A configuration change request is attached only
					// when SetProfile reports a change, using the configuration active for the
					// profile's ChannelOverride.
					if (profileChanged)
					{
						// Attach ActiveConfigurationChangeRequest to ProfileUpdate.
						DeploymentConfiguration config = DeploymentConfigurationManager.ActiveDeploymentConfiguration(ProfileSettingsFor(profileName).ChannelOverride);
						if (config == null)
						{
							// The profile update is still added to the list, just without a change
							// request.
							Logger.Error(@"ServiceRequestSaveSettings: Profile manager indicated a new configuration, but deployment manager did not provide one.");
						}
						else
						{
							profileUpdate.ActiveConfigurationChangeRequest = _service.CreateActiveConfigurationChangedRequest(config.Data, profileName);
						}
					}

					// Every profile in the request produces one entry, whether or not it changed.
					profileUpdates.Add(profileUpdate);
				} // END foreach
			} // END if
			return profileUpdates;
		}

	} // END class SaveSettingsRequestProcessor
}
