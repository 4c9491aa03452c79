using System;
using System.Drawing;
using System.Xml.Serialization;
using ContentManager.DataModel;

namespace ZalvaTro.ContentPlayerShared.IPC
{
    /// <summary>
    /// Messages sent from the Content Player (and its tools) to the Content Player Service.
    /// Every concrete subclass must also be listed in an XmlInclude below.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ServiceRequestSendSettings))]
    [XmlInclude(typeof(ServiceRequestSaveSettings))]
    [XmlInclude(typeof(ServiceRequestChangeListener))]
    [XmlInclude(typeof(ServiceRequestWritePersistentVariable))]
    [XmlInclude(typeof(ServiceRequestUnwritePersistentVariable))]
    [XmlInclude(typeof(ServiceRequestReadPersistentVariables))]
    [XmlInclude(typeof(ServiceRequestReadCloudLabels))]
    [XmlInclude(typeof(ServiceRequestSendProgressiveData))]
    [XmlInclude(typeof(ServiceRequestCloudInfo))]
    [XmlInclude(typeof(ServiceRequestSetUnsupportedContent))]
    [XmlInclude(typeof(ServiceRequestUpdatePlayerStarted))]
    [XmlInclude(typeof(ServiceRequestUpdatePlayerStopped))]
    [XmlInclude(typeof(ServiceRequestUpdateLastError))]
    [XmlInclude(typeof(ServiceRequestUpdateLastPlayedContent))]
    [XmlInclude(typeof(ServiceRequestCheckDeployment))]
    [XmlInclude(typeof(ServiceRequestCheckCloudDeployment))]
    [XmlInclude(typeof(ServiceRequestRebroadcastDeploymentProgress))]
    [XmlInclude(typeof(ServiceRequestPerformPlayerCommand))]
    [XmlInclude(typeof(ServiceRequestScreenshotUpdated))]
    [XmlInclude(typeof(ServiceRequestPurgeCache))]
    public abstract class ServiceRequest
    {
        public int Id { get; set; }

        public ServiceRequest()
        {
            this.Id = System.Threading.Interlocked.Increment(ref _globalId);
        }
        private static int _globalId = 0;

        public override string ToString()
        {
            return GetType().Name + " [ID=" + this.Id + "]";
        }
    }

    [Serializable]
    public class ServiceRequestSendSettings : ServiceRequest
    {
        public bool WantDeploymentConfigurations { get; set; }
        public bool WantDeviceSettings { get; set; }
        public bool WantDeviceStatus { get; set; }
        public bool WantPlayerProfiles { get; set; }
    }

    [Serializable]
    public class ServiceRequestSaveSettings : ServiceRequest
    {
        public bool WantRemoveShare { get; set; }
        public DeviceSettings DeviceSettings { get; set; }
        public SerializableKeyValuePair<string, ProfileSettings>[] ProfileSettings { get; set; }
        public SerializableKeyValuePair<string, DeploymentSettings>[] DeploymentSettings { get; set; }
    }

    [Serializable]
    public class ServiceRequestChangeListener : ServiceRequest
    {
        public bool IsListening { get; set; }
        public string PipeName { get; set; }
    }

    [Serializable]
    public class ServiceRequestWritePersistentVariable : ServiceRequest
    {
        public string ProfileName { get; set; }
        public string DeploymentId { get; set; }
        public Guid Domain { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }

    [Serializable]
    public class ServiceRequestUnwritePersistentVariable : ServiceRequest
    {
        public string ProfileName { get; set; }
        public string DeploymentId { get; set; }
        public Guid Domain { get; set; }
        public string Key { get; set; }
    }

    [Serializable]
    public class ServiceRequestReadPersistentVariables : ServiceRequest
    {
        public string ProfileName { get; set; }
        public string DeploymentId { get; set; }
    }

    [Serializable]
    public class ServiceRequestReadCloudLabels : ServiceRequest
    {
    }

    [Serializable]
    public class ServiceRequestSendProgressiveData : ServiceRequest
    {
    }

    [Serializable]
    public class ServiceRequestCloudInfo : ServiceRequest
    {
    }

    [Serializable]
    public class ServiceRequestSetUnsupportedContent : ServiceRequest
    {
        public bool NotifyPlayer { get; set; }
        public SignageStatusUnsupportedContent[] UnsupportedContent { get; set; }
    }

    [Serializable]
    public class ServiceRequestUpdatePlayerStarted : ServiceRequest
    {
        public bool NotifyPlayer { get; set; }
        public string ProfileName { get; set; }
        public Rectangle? ScreenBounds { get; set; }
        public SignageStatusUnsupportedContent[] UnsupportedContent { get; set; }
    }

    [Serializable]
    public class ServiceRequestUpdatePlayerStopped : ServiceRequest
    {
        public bool NotifyPlayer { get; set; }
        public string ProfileName { get; set; }
        public Rectangle? PlayerBounds { get; set; }
        public WindowState? PlayerWindowState { get; set; }
        public PlayerCloseReason? Reason { get; set; }
    }

    [Serializable]
    public class ServiceRequestUpdateLastError : ServiceRequest
    {
        public bool NotifyPlayer { get; set; }
        public string ProfileName { get; set; }
        public string LastErrorMessage { get; set; }
        public DateTime LastErrorTime { get; set; }
    }

    [Serializable]
    public class ServiceRequestUpdateLastPlayedContent : ServiceRequest
    {
        public bool NotifyPlayer { get; set; }
        public string ProfileName { get; set; }
        public PlayedContent PlayedContent { get; set; }
    }

    [Serializable]
    public class ServiceRequestCheckDeployment : ServiceRequest
    {
        public string ChannelId { get; set; }
        public bool Force { get; set; }
    }

    [Serializable]
    public class ServiceRequestCheckCloudDeployment : ServiceRequest
    {
        public bool Force { get; set; }
    }

    [Serializable]
    public class ServiceRequestRebroadcastDeploymentProgress : ServiceRequest
    {
    }

    [Serializable]
    public class ServiceRequestPerformPlayerCommand : ServiceRequest
    {
        public PlayerCommand[] Commands { get; set; }
    }

    [Serializable]
    public class ServiceRequestScreenshotUpdated : ServiceRequest
    {
        public bool WantUpload { get; set; }
    }

    [Serializable]
    public class ServiceRequestPurgeCache : ServiceRequest
    {
        public string ChannelId { get; set; }
    }
}
