/*
 * Routes each incoming service request, whether it comes from a webservice command or from local
 * communication, to one handler by testing its runtime type in turn, and returns a response
 * object. The processor keeps no state of its own. Every property reads through the owning
 * service, so settings, statuses, profiles and deployment managers are read and changed in place
 * on that service. Requests that change state update a profile or device status and then call the
 * service's CleanSettings or CleanDevice, which persists the change and can tell the player about
 * it. A request type that matches no branch raises ArgumentException instead of returning a
 * failure response.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ContentManager;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.ContentPlayerShared.IPC;

namespace ContentPlayerService
{
    /// <summary>
    /// Utility class provides methods to supporting handling of both webservice commands and local communication commands.
    /// The intent is to ensure common commands are consolidated to a single code path in one place.
    /// </summary>
    internal class ServiceRequestProcessor
    {
        /// <summary>
        /// The owning service. Each property below reads through it on every access, so it returns
        /// whatever object the service holds at that moment, not a value captured at construction.
        /// </summary>
        private readonly ServiceMain _service;

        private DeviceSettings DeviceSettings => _service.DeviceSettings;

        private DeviceStatus DeviceStatus => _service.DeviceStatus;

        private PlayerProfile ProfileFor(string profileName) => _service.ProfileFor(profileName);

        private ProfileStatus ProfileStatusFor(string profileName) => _service.ProfileStatusFor(profileName);

        private IEnumerable<KeyValuePair<string, PlayerProfile>> AllProfiles => _service.AllProfiles;

        private ZalvaTro.ContentPlayerShared.DeploymentManagement.DeploymentConfigurationManager DeploymentConfigurationManager => _service.DeploymentConfigurationManager;

        private DeploymentStatusManager DeploymentStatusManager => _service.DeploymentStatusManager;

        private ServiceDeploymentManager DeploymentManager => _service.DeploymentManager;

        public ServiceRequestProcessor(ServiceMain service)
        {
            _service = service;
        }
        /// <summary>
        /// Branches are tested from top to bottom by type pattern, and the first match returns. A
        /// request whose type derives from an earlier-tested type is therefore handled by that
        /// earlier branch. A null request matches no branch and fails at request.GetType() in the
        /// final throw.
        /// </summary>
        public ServiceResponse ProcessServiceRequest(ServiceRequest request)
        {
            if (request is ServiceRequestSendSettings requestSendSettings)
            {
                ServiceResponseSettings response = new ServiceResponseSettings();
                // Each Want flag is independent. Response fields whose flag is false keep their
                // defaults. Configurations are refreshed before they are read, so the array holds
                // the set as it stands after the refresh.
                if (requestSendSettings.WantDeploymentConfigurations)
                {
                    DeploymentManager.RefreshDeploymentConfigurations();
                    response.DeploymentConfigurations = DeploymentConfigurationManager.AllConfigurations.ToArray();
                }
                if (requestSendSettings.WantDeviceSettings)
                {
                    response.DeviceSettings = DeviceSettings;
                }
                if (requestSendSettings.WantDeviceStatus)
                {
                    response.DeviceStatus = DeviceStatus;
                }
                if (requestSendSettings.WantPlayerProfiles)
                {
                    // Flattens the profile enumeration into an array of SerializableKeyValuePair,
                    // one entry per profile name, in enumeration order.
                    response.PlayerProfiles = AllProfiles.Select((kv) => new SerializableKeyValuePair<string, PlayerProfile>(kv.Key, kv.Value)).ToArray();
                }
                return response;
            }
            if (request is ServiceRequestSendProgressiveData)
            {
                return _service.CreateProgressiveDataResponse();
            }
            if (request is ServiceRequestCloudInfo)
            {
                return _service.CreateCloudInfoResponse();
            }

            if (request is ServiceRequestSetUnsupportedContent requestSetUnsupportedContent)
            {
                // The request's list replaces the device's unsupported-content value outright.
                // CleanDevice is then called with the request's notify flag.
                DeviceStatus.UnsupportedContent = requestSetUnsupportedContent.UnsupportedContent;
                _service.CleanDevice(requestSetUnsupportedContent.NotifyPlayer);
                return new ServiceResponseSuccess();
            }

            if (request is ServiceRequestUpdatePlayerStarted upStart)
            {
                // An unknown profile name is logged and answered with a failure before any status
                // is touched.
                ProfileStatus status = this.ProfileStatusFor(upStart.ProfileName);
                if (status == null)
                {
                    Logging.Logger.Error("ServiceRequestUpdatePlayerStarted: no profile found matching \"" + upStart.ProfileName + ". Ignoring.");
                    return new ServiceResponseFailure();
                }
                // The player-reported unsupported content is copied into device status only when
                // IsUnsupportedContentRefreshed is on. Otherwise the existing value is kept.
                if (DeviceSettings.IsUnsupportedContentRefreshed)
                {
                    DeviceStatus.UnsupportedContent = upStart.UnsupportedContent;
                }
                status.IsRunning = true;
                // Bounds from before this update are saved so the check further down can spot the
                // first change from empty to non-empty bounds.
                Rectangle prevBounds = status.ScreenBounds;
                if (upStart.ScreenBounds.HasValue)
                {
                    status.ScreenBounds = upStart.ScreenBounds.Value;
                    Logging.Logger.Debug(string.Format("updating profile status bounds to = {0}", upStart.ScreenBounds.Value.Size));
                }
                // Persists device and profile state for this profile, including cloud status, and
                // passes on the request's notify flag. This runs before NotifyPlayerStarted and
                // before the cloud check.
                _service.CleanSettings(wantDevice: true, wantProfiles: true, upStart.ProfileName, wantCloudStatus: true, upStart.NotifyPlayer);

                if (Paths.IsDefaultProfile(upStart.ProfileName))
                {
                    _service.NotifyPlayerStarted();
                }

                // Forces a cloud deployment check only on the change from Rectangle.Empty to real
                // bounds. For example, a first start that reports 1920x1080 triggers it. A later
                // start with bounds already stored, or a start that reports no bounds, skips it.
                if (prevBounds == Rectangle.Empty && status.ScreenBounds != Rectangle.Empty)
                {
                    _service.CheckCloudDeployment(force: true);
                }

                return new ServiceResponseSuccess();
            }

            if (request is ServiceRequestUpdatePlayerStopped upStop)
            {
                return ProcessUpdatePlayerStopped(upStop);
            }

            if (request is ServiceRequestUpdateLastError upError)
            {
                ProfileStatus status = ProfileStatusFor(upError.ProfileName);
                if (status == null)
                {
                    Logging.Logger.Error("ServiceRequestUpdateLastError: no profile found matching \"" + upError.ProfileName + ". Ignoring.");
                    return new ServiceResponseFailure();
                }

                // Both error fields are overwritten from the request. Only profile and cloud
                // status are then cleaned, not the device.
                status.LastErrorMessage = upError.LastErrorMessage;
                status.LastErrorTime = upError.LastErrorTime;
                _service.CleanSettings(wantDevice: false, wantProfiles: true, upError.ProfileName, wantCloudStatus: true, upError.NotifyPlayer);
                return new ServiceResponseSuccess();
            }

            if (request is ServiceRequestUpdateLastPlayedContent updateContent)
            {
                // A null played-content value is rejected before the profile lookup, and nothing
                // is logged.
                if (updateContent.PlayedContent == null)
                {
                    return new ServiceResponseFailure();
                }

                ProfileStatus status = ProfileStatusFor(updateContent.ProfileName);
                if (status == null)
                {
                    Logging.Logger.Error("ServiceRequestUpdateLastPlayedContent: no profile found matching \"" + updateContent.ProfileName + ". Ignoring.");
                    return new ServiceResponseFailure();
                }
                status.LastContentPlayed = updateContent.PlayedContent;
                _service.CleanSettings(wantDevice: false, wantProfiles: true, updateContent.ProfileName, wantCloudStatus: true, updateContent.NotifyPlayer);
                return new ServiceResponseSuccess();
            }

            if (request is ServiceRequestSaveSettings reqSaveSettings)
            {
                // A new SaveSettingsRequestProcessor is built for each request. Success is
                // returned whenever Execute returns, and any exception it throws propagates to the
                // caller.
                new SaveSettingsRequestProcessor(_service).Execute(reqSaveSettings);
                return new ServiceResponseSuccess();
            }

            if (request is ServiceRequestCheckDeployment reqCheckDeployment)
            {
                // ChannelId and Force pass through unchanged. The success response only means the
                // call returned without throwing.
                DeploymentManager.CheckDeployment(reqCheckDeployment.ChannelId, reqCheckDeployment.Force);
                return new ServiceResponseSuccess();
            }

            if (request is ServiceRequestCheckCloudDeployment reqCheckCloudDeployment)
            {
                _service.CheckCloudDeployment(reqCheckCloudDeployment.Force);
                return new ServiceResponseSuccess();
            }

            if (request is ServiceRequestChangeListener reqChangeListener)
            {
                // IsListening picks between finding or creating a listener for PipeName and
                // removing the listener for that pipe name.
                if (reqChangeListener.IsListening)
                {
                    _service.FindOrCreateListener(reqChangeListener.PipeName);
                }
                else
                {
                    _service.RemoveListener(reqChangeListener.PipeName);
                }
                return new ServiceResponseSuccess();
            }

            if (request is ServiceRequestRebroadcastDeploymentProgress reqRebroadcastProgress)
            {
                // Re-sends the status manager's latest event only while a deployment check is
                // running. A current event that is neither a progress nor an error event, or no
                // running check, sends nothing but still returns success.
                if (DeploymentManager != null && DeploymentManager.IsCheckingDeployment)
                {
                    EventArgs eventArgs = DeploymentStatusManager.CurrentEvent;
                    if (eventArgs is DeploymentProgressEventArgs progressEventArgs)
                    {
                        _service.BroadcastDeploymentProgress(progressEventArgs);
                    }
                    else if (eventArgs is DeploymentErrorEventArgs errorEventArgs)
                    {
                        _service.BroadcastDeploymentError(errorEventArgs);
                    }
                }
                return new ServiceResponseSuccess();
            }
            if (request is ServiceRequestPerformPlayerCommand reqCommand)
            {
                // A new command handler is built for each request, and all of the request's
                // commands are handed to it at once.
                new ServiceCommandHandler(_service).PerformPlayerCommands(reqCommand.Commands);
                return new ServiceResponseSuccess();
            }

            if (request is ServiceRequestScreenshotUpdated reqScreenshotUpdated)
            {
                _service.HandleScreenshotUpdated(reqScreenshotUpdated.WantUpload);
                return new ServiceResponseSuccess();
            }

            if (request is ServiceRequestPurgeCache reqPurgeCache)
            {
                // Called on the ServiceDeploymentManager type rather than through the
                // DeploymentManager property, so it does not go through the service's instance.
                ServiceDeploymentManager.PurgeCache(reqPurgeCache.ChannelId);
                return new ServiceResponseSuccess();
            }

            if (request is ServiceRequestWritePersistentVariable reqWritePersistentVariable)
            {
                string key = reqWritePersistentVariable.Key;
                string value = reqWritePersistentVariable.Value;
                ProfileStatus status = ProfileStatusFor(reqWritePersistentVariable.ProfileName);

                // The response defaults to failure with an empty message. Only a profile that is
                // found sets result to true.
                bool result = false;
                string failure = "";

                if (status == null) 
                {
                    failure = $"Failed to find profile named '{reqWritePersistentVariable.ProfileName}'";
                }
                else
                {
                    // Settings are persisted only when SetPersistedVariable returns true. Either
                    // way the request counts as a success once the profile exists. Cloud status
                    // and player notification are skipped here.
                    if (status.SetPersistedVariable(reqWritePersistentVariable.DeploymentId, key, value))
                    {
                        _service.CleanSettings(wantDevice: false, wantProfiles: true, reqWritePersistentVariable.ProfileName, wantCloudStatus: false, notifyPlayer: false);
                    }
                    result = true;
                }
                
                return new ServiceResponseResult() { Success=result, FailureMessage=failure };
            }

            if (request is ServiceRequestUnwritePersistentVariable reqUnwritePersistentVariable)
            {
                string key = reqUnwritePersistentVariable.Key;
                ProfileStatus status = ProfileStatusFor(reqUnwritePersistentVariable.ProfileName);

                bool result = false;
                string failure = "";

                if (status == null)
                {
                    failure = $"Failed to find profile named '{reqUnwritePersistentVariable.ProfileName}'";
                }
                else
                {
                    // A false return from ClearPersistedVariable skips the save, yet the request
                    // still reports success.
                    if (status.ClearPersistedVariable(reqUnwritePersistentVariable.DeploymentId, key))
                    {
                        _service.CleanSettings(wantDevice: false, wantProfiles: true, reqUnwritePersistentVariable.ProfileName, wantCloudStatus: false, notifyPlayer: false);
                    }
                    result = true;
                }

                return new ServiceResponseResult() { Success = result, FailureMessage = failure };
            }

            if (request is ServiceRequestReadPersistentVariables reqReadPersistentVariable)
            {
                bool result = false;
                string failure = "";
                // Starts as an empty dictionary, so a profile with no variables for this
                // deployment, or with a null PersistedVariables, still gets a non-null, empty set
                // in the response.
                SerializableDictionary<string, string> varDictionary = new SerializableDictionary<string, string>();

                ProfileStatus status = ProfileStatusFor(reqReadPersistentVariable.ProfileName);

                if (status == null)
                {
                    failure = $"Failed to find profile named '{reqReadPersistentVariable.ProfileName}'";
                }
                else
                {
                    result = true;
                    if (status.PersistedVariables != null && status.PersistedVariables.ContainsKey(reqReadPersistentVariable.DeploymentId))
                    {
                        varDictionary = status.PersistedVariables[reqReadPersistentVariable.DeploymentId];
                    }
                }
                return new ServiceResponseReadPersistentVariables() { Success = result, FailureMessage = failure, SignVariables = varDictionary };
            }

            if (request is ServiceRequestReadCloudLabels)
            {
                return ProcessReadCloudLabels();
            }

            throw new ArgumentException("Unknown ServiceRequest type: " + request.GetType());
        }

        /// <summary>
        /// Looks up the whole PlayerProfile, not just its status, because the stop request can also
        /// carry window bounds and a window state to store in the profile's settings.
        /// </summary>
        private ServiceResponse ProcessUpdatePlayerStopped(ServiceRequestUpdatePlayerStopped upStop)
        {
            if (Logging.IsDebugEnabled) Logging.Logger.Debug("ContentPlayerService.ProcessUpdatePlayerStopped Reason: " + upStop.Reason);

            PlayerProfile profile = ProfileFor(upStop.ProfileName);
            if (profile == null)
            {
                Logging.Logger.Error("ServiceRequestUpdatePlayerStopped: no profile found matching \"" + upStop.ProfileName + ". Ignoring.");
                return new ServiceResponseFailure();
            }

            // Only values present in the request overwrite stored settings. An absent value leaves
            // the previous bounds or window state in place.
            if (upStop.PlayerBounds.HasValue)
            {
                profile.Settings.PlayerBounds = upStop.PlayerBounds.Value;
            }
            if (upStop.PlayerWindowState.HasValue)
            {
                profile.Settings.PlayerWindowState = upStop.PlayerWindowState.Value;
            }

            // IsRunning is cleared before CleanSettings, so the persisted status records the stop.
            profile.Status.IsRunning = false;
            _service.CleanSettings(wantDevice: false, wantProfiles: true, upStop.ProfileName, wantCloudStatus: true, upStop.NotifyPlayer);

            // The stop notification is sent only for the default profile, and only when a reason
            // was given.
            if (Paths.IsDefaultProfile(upStop.ProfileName))
            {
                if (upStop.Reason.HasValue)
                {
                    _service.NotifyPlayerStopped(upStop.Reason.Value);
                }
            }

            return new ServiceResponseSuccess();
        }

        /// <summary>
        /// Reports success in every case that returns. Labels are copied from device status only
        /// when UseZalvatroCloud is set; otherwise the dictionary goes back empty. Labels are
        /// copied key by key into a new dictionary that is built for this response.
        /// </summary>
        private ServiceResponseReadCloudLabels ProcessReadCloudLabels()
        {
            var cloudLabels = new SerializableDictionary<string, string>();
            var deviceStatus = DeviceStatus;
            bool success = true;

            if (DeviceSettings.UseZalvatroCloud)
            {
                foreach (var kv in deviceStatus.CloudLabels)
                {
                    cloudLabels[kv.Key] = kv.Value;
                }
            }
            return new ServiceResponseReadCloudLabels()
            { 
                Success = success,
                FailureMessage = string.Empty,
                CloudLabels = cloudLabels
            };
        }
    }
}
