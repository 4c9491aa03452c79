/*
 * Turns each incoming IPC service request into a response by matching its runtime type and then
 * reading or changing the device settings, device status and per-profile state held by a MainTask.
 * The processor keeps no state beyond that MainTask reference, and every accessor forwards to it
 * on each use. Handlers that change profile or device data then call CleanSettings on the
 * MainTask, whose flags choose whether device data and the named profile are cleaned and whether
 * the cloud and the player are notified. Saving settings, player commands and deployment checks
 * are handed to SaveSettingsRequestProcessor, ServiceCommandHandler or the deployment managers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.ContentPlayerShared.IPC;

namespace ZALVATRO.ContentPlayerTasks;
internal class ServiceRequestProcessor
{
    /// <summary>
    /// The only stored state; the expression-bodied properties below read through it on every
    /// access, so they are never cached here.
    /// </summary>
    private readonly MainTask _mainTask;

    private DeviceSettings DeviceSettings => _mainTask.DeviceSettings;
    private DeviceStatus DeviceStatus => _mainTask.DeviceStatus;

    /// <summary>
    /// Name lookups; the handlers treat a null result as an unknown profile and answer with a
    /// failure.
    /// </summary>
    private PlayerProfile ProfileFor(string profileName) => _mainTask.ProfileFor(profileName);
    private ProfileStatus ProfileStatusFor(string profileName) => _mainTask.ProfileStatusFor(profileName);
    private IEnumerable<KeyValuePair<string, PlayerProfile>> AllProfiles => _mainTask.AllProfiles;

    private DeploymentConfigurationManager DeploymentConfigurationManager => _mainTask.DeploymentConfigurationManager;
    private DeploymentStatusManager DeploymentStatusManager => _mainTask.DeploymentStatusManager;
    private ServiceDeploymentManager DeploymentManager => _mainTask.DeploymentManager;

    public ServiceRequestProcessor(MainTask mainTask)
    {
        _mainTask = mainTask;
    }

    // Processes the ServiceRequest messages.
    public ServiceResponse ProcessServiceRequest(ServiceRequest request)
    {
        // Cases are tried top to bottom against the request's runtime type. A type with no case
        // falls to default and throws instead of returning a failure response, and a null request
        // also reaches default, where request.GetType() raises NullReferenceException.
        switch (request)
        {
            case ServiceRequestSendSettings settingsRequest:
                var settings = new ServiceResponseSettings();

                // Configurations are refreshed before they are copied, so the response carries the
                // manager's view after the refresh; each flag independently fills its own part of
                // the response.
                if (settingsRequest.WantDeploymentConfigurations)
                {
                    DeploymentManager.RefreshDeploymentConfigurations();
                    settings.DeploymentConfigurations = DeploymentConfigurationManager.AllConfigurations.ToArray();
                }
                if (settingsRequest.WantDeviceSettings)
                {
                    settings.DeviceSettings = DeviceSettings;
                }
                if (settingsRequest.WantDeviceStatus)
                {
                    settings.DeviceStatus = DeviceStatus;
                }
                if (settingsRequest.WantPlayerProfiles)
                {
                    // Each pair is rewrapped as a SerializableKeyValuePair and materialized with
                    // ToArray, so the response holds the set of profiles present at this moment.
                    settings.PlayerProfiles = AllProfiles                        
                        .Select(kv => new SerializableKeyValuePair<string, PlayerProfile>(kv.Key, kv.Value))
                        .ToArray();
                }
                return settings;

            // Building these two responses is left entirely to MainTask.
            case ServiceRequestSendProgressiveData:
                return _mainTask.CreateProgressiveDataResponse();

            case ServiceRequestCloudInfo:
                return _mainTask.CreateCloudInfoResponse();

            case ServiceRequestSetUnsupportedContent setUnsupportedReq:
                // The reported value is stored first, so the CleanDevice call that follows, with
                // the request's NotifyPlayer flag, works with the new value.
                DeviceStatus.UnsupportedContent = setUnsupportedReq.UnsupportedContent;
                _mainTask.CleanDevice(setUnsupportedReq.NotifyPlayer);
                return new ServiceResponseSuccess();

            case ServiceRequestUpdatePlayerStarted startedReq:
                // The negated type pattern both rejects a null lookup and binds the result, so
                // later lines use profile without another null check.
                if (ProfileStatusFor(startedReq.ProfileName) is not ProfileStatus profile)
                {
                    Logging.Logger.Error($"ServiceRequestUpdatePlayerStarted: no profile found matching \"{startedReq.ProfileName}. Ignoring.");
                    return new ServiceResponseFailure();
                }
                // Unsupported-content data in a start message is taken only when this device
                // setting is on; otherwise the stored value is kept.
                if(DeviceSettings.IsUnsupportedContentRefreshed)
                {
                    DeviceStatus.UnsupportedContent = startedReq.UnsupportedContent;
                }

                profile.IsRunning = true; // this is volatile data.
                // prev keeps the bounds from before this update for the check below; a request
                // with null ScreenBounds leaves the stored bounds unchanged.
                var prev = profile.ScreenBounds;
                if (startedReq.ScreenBounds is Rectangle bounds)
                {
                    profile.ScreenBounds = bounds;
                    Logging.Logger.Debug($"updating profile status bounds to = {bounds.Size}");
                }
                // The positional flags follow the parameter order named further down: clean
                // device, clean profile, profile name, notify cloud, and notify player as the
                // request asks.
                _mainTask.CleanSettings(true, true, startedReq.ProfileName, true, startedReq.NotifyPlayer);

                if (Paths.IsDefaultProfile(startedReq.ProfileName))
                {
                    _mainTask.NotifyPlayerStarted();
                }

                // A forced cloud deployment check happens only when the bounds go from empty to
                // non-empty, e.g. prev (0,0,0,0) and new (0,0,1920,1080); a start with no bounds,
                // or one that replaces non-zero bounds, does not trigger it.
                if (prev == new Rectangle() && profile.ScreenBounds != new Rectangle())
                {
                    _mainTask.CheckCloudDeployment(true);
                }

                return new ServiceResponseSuccess();

            case ServiceRequestUpdatePlayerStopped stoppedReq:
                return ProcessUpdatePlayerStopped(stoppedReq);

            case ServiceRequestUpdateLastError errorReq:
                if (ProfileStatusFor(errorReq.ProfileName) is not ProfileStatus errorStatus)
                {
                    Logging.Logger.Error($"ServiceRequestUpdateLastError: no profile found matching \"{errorReq.ProfileName}. Ignoring.");
                    return new ServiceResponseFailure();
                }
                // The new error overwrites the previous one; unlike the start case, device data is
                // not cleaned.
                errorStatus.LastErrorMessage = errorReq.LastErrorMessage;
                errorStatus.LastErrorTime = errorReq.LastErrorTime;
                _mainTask.CleanSettings(false, true, errorReq.ProfileName, true, errorReq.NotifyPlayer);
                return new ServiceResponseSuccess();

            case ServiceRequestUpdateLastPlayedContent contentReq:
                // A null PlayedContent fails before the profile lookup and without logging.
                if (contentReq.PlayedContent == null)
                    return new ServiceResponseFailure();

                if (ProfileStatusFor(contentReq.ProfileName) is not ProfileStatus contentStatus)
                {
                    Logging.Logger.Error($"ServiceRequestUpdateLastPlayedContent: no profile found matching \"{contentReq.ProfileName}. Ignoring.");
                    return new ServiceResponseFailure();
                }

                contentStatus.LastContentPlayed = contentReq.PlayedContent;
                _mainTask.CleanSettings(false, true, contentReq.ProfileName, true, contentReq.NotifyPlayer);
                return new ServiceResponseSuccess();

            case ServiceRequestSaveSettings saveSettingsReq:
                // Whatever Execute does, success is returned unless it throws.
                new SaveSettingsRequestProcessor(_mainTask).Execute(saveSettingsReq);
                return new ServiceResponseSuccess();

            case ServiceRequestCheckDeployment checkDeploymentReq:
                DeploymentManager.CheckDeployment(checkDeploymentReq.ChannelId, checkDeploymentReq.Force);
                return new ServiceResponseSuccess();

            case ServiceRequestCheckCloudDeployment checkCloudDeploymentReq:
                _mainTask.CheckCloudDeployment(checkCloudDeploymentReq.Force);
                return new ServiceResponseSuccess();

            case ServiceRequestChangeListener changeListenerReq:
                // True finds or creates the listener for the named pipe, false removes it; success
                // is returned either way.
                if(changeListenerReq.IsListening)
                {
                    _mainTask.FindOrCreateListener(changeListenerReq.PipeName);
                }
                else
                {
                    _mainTask.RemoveListener(changeListenerReq.PipeName);
                }
                return new ServiceResponseSuccess();

            case ServiceRequestRebroadcastDeploymentProgress:
                // The current event is re-sent only while a check is running; an event of another
                // type, or null, matches neither case, so nothing is broadcast, yet success is
                // still returned.
                if (DeploymentManager.IsCheckingDeployment)
                {
                    switch (DeploymentStatusManager.CurrentEvent)
                    {
                        case DeploymentProgressEventArgs progress:
                            _mainTask.BroadcastDeploymentProgress(progress);
                            break;
                        case DeploymentErrorEventArgs error:
                            _mainTask.BroadcastDeploymentError(error);
                            break;
                    }
                }
                return new ServiceResponseSuccess();

            case ServiceRequestPerformPlayerCommand playerCommandReq:
                new ServiceCommandHandler(_mainTask).HandleCommands(playerCommandReq.Commands);
                return new ServiceResponseSuccess();

            case ServiceRequestScreenshotUpdated screenshotReq:
                _mainTask.HandleScreenshotUpdated(screenshotReq.WantUpload);
                return new ServiceResponseSuccess();

            case ServiceRequestPurgeCache purgeCacheReq:
                // The call is made on the type, so PurgeCache is static and does not go through
                // the MainTask's manager instance.
                ServiceDeploymentManager.PurgeCache(purgeCacheReq.ChannelId);
                return new ServiceResponseSuccess();

            case ServiceRequestWritePersistentVariable writeReq:

                string id = writeReq.DeploymentId;
                Guid domain = writeReq.Domain;
                string k = writeReq.Key;
                // failure is declared with v and assigned on each path before it is used.
                string v = writeReq.Value, failure;

                if (ProfileStatusFor(writeReq.ProfileName) is not ProfileStatus profileWrite)
                {
                    failure = $"Failed to find profile named '{writeReq.ProfileName}'";
                    return new ServiceResponseResult() { Success = false, FailureMessage = failure };
                }
                // A missing profile is the only failure. When SetPersistedVariable returns false
                // the response still reports success, and only a true result saves the profile,
                // with no cloud or player notification.
                failure = string.Empty;

                if(profileWrite.SetPersistedVariable(id, domain, k, v))
                {
                    _mainTask.CleanSettings(wantCleanDevice: false, wantCleanProfile: true, writeReq.ProfileName, notifyCloud: false, notifyPlayer: false);
                }
                return new ServiceResponseResult() { Success = true, FailureMessage = failure };

            case ServiceRequestUnwritePersistentVariable unwriteReq:
                string did = unwriteReq.DeploymentId;
                Guid dDomain = unwriteReq.Domain;
                string key = unwriteReq.Key, errorMessage;

                if (ProfileStatusFor(unwriteReq.ProfileName) is not ProfileStatus profileUnwrite)
                {
                    errorMessage = $"Failed to find profile named '{unwriteReq.ProfileName}'";
                    return new ServiceResponseResult() { Success = false, FailureMessage = errorMessage };
                }
                errorMessage = string.Empty;

                // Same rule as the write case: a false result still reports success and skips the
                // save.
                if(profileUnwrite.ClearPersistedVariable(did, dDomain, key))
                {
                    _mainTask.CleanSettings(wantCleanDevice: false, wantCleanProfile: true, unwriteReq.ProfileName, notifyCloud: false, notifyPlayer: false);
                }

                return new ServiceResponseResult() { Success = true, FailureMessage = errorMessage };
            case ServiceRequestReadPersistentVariables readReq:
                bool readSuccess = false;
                string readFailure;
                // vars starts empty, so a missing profile, a null PersistedVariables map or an
                // unknown DeploymentId all return an empty dictionary; only the missing profile
                // sets Success false.
                SerializableDictionary<Guid, SerializableDictionary<string, string>> vars = new();

                if (ProfileStatusFor(readReq.ProfileName) is not ProfileStatus profileRead)
                {
                    readFailure = $"Failed to find profile named '{readReq.ProfileName}'";
                }
                else
                {
                    readFailure = string.Empty;
                    readSuccess = true;
                    // The null test comes first because calling ContainsKey on a null map would
                    // throw.
                    if(profileRead.PersistedVariables is not null && profileRead.PersistedVariables.ContainsKey(readReq.DeploymentId))
                    {
                        vars = profileRead.PersistedVariables[readReq.DeploymentId];
                    }
                }
                return new ServiceResponseReadPersistentVariables()
                {
                    Success = readSuccess,
                    FailureMessage = readFailure,
                    SignVariables = vars,
                };

            case ServiceRequestReadCloudLabels:
                return ProcessReadCloudLabels();

            default:
                throw new ArgumentException("Unknown ServiceRequest type: " + request.GetType());
        }
    }

    /// <summary>
    /// This handler looks up the whole PlayerProfile rather than only its status, because window
    /// bounds and state go to the profile's Settings while IsRunning goes to its Status.
    /// </summary>
    private ServiceResponse ProcessUpdatePlayerStopped(ServiceRequestUpdatePlayerStopped stoppedReq)
    {
        if (Logging.IsDebugEnabled)
            Logging.Logger.Debug("ContentPlayerService.ProcessUpdatePlayerStopped Reason: " + stoppedReq.Reason);

        PlayerProfile profile = ProfileFor(stoppedReq.ProfileName);
        if (profile == null)
        {
            Logging.Logger.Error($"ServiceRequestUpdatePlayerStopped: no profile found matching \"{stoppedReq.ProfileName}. Ignoring.");
            return new ServiceResponseFailure();
        }

        // Only values present in the request overwrite the saved ones; a null keeps the last
        // stored bounds or window state.
        if (stoppedReq.PlayerBounds.HasValue)
        {
            profile.Settings.PlayerBounds = stoppedReq.PlayerBounds.Value;
        }
        if (stoppedReq.PlayerWindowState.HasValue)
        {
            profile.Settings.PlayerWindowState = stoppedReq.PlayerWindowState.Value;
        }

        profile.Status.IsRunning = false; // this is volatile data.

        // Unlike the start handler, device data is not cleaned; the profile is saved and the cloud
        // is notified.
        _mainTask.CleanSettings(wantCleanDevice: false, wantCleanProfile: true, stoppedReq.ProfileName, notifyCloud: true, notifyPlayer: stoppedReq.NotifyPlayer);

        // The stopped notification needs both the default profile and a reason, so a stop without
        // a Reason is saved but not announced.
        if (Paths.IsDefaultProfile(stoppedReq.ProfileName))
        {
            if (stoppedReq.Reason.HasValue)
            {
                _mainTask.NotifyPlayerStopped(stoppedReq.Reason.Value);
            }
        }

        return new ServiceResponseSuccess();
    }

    /// <summary>
    /// success is never set to false, so this always reports success. When the cloud setting is off
    /// the labels map is empty, and otherwise entries are copied one by one into a new dictionary
    /// rather than sharing the DeviceStatus collection.
    /// </summary>
    private ServiceResponseReadCloudLabels ProcessReadCloudLabels()
    {
        SerializableDictionary<string, string> labels = new SerializableDictionary<string, string>();
        bool success = true;

        if (DeviceSettings.UseZalvatroCloud)
        {
            foreach (var kv in DeviceStatus.CloudLabels)
            {
                labels[kv.Key] = kv.Value;
            }
        }

        return new ServiceResponseReadCloudLabels()
        {
            Success = success,
            FailureMessage = string.Empty,
            CloudLabels = labels,
        };
    }
}
