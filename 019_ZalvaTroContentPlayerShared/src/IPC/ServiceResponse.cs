using System;
using System.Xml.Serialization;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;

namespace ZalvaTro.ContentPlayerShared.IPC
{
    /// <summary>
    /// Messages sent back from the Content Player Service. Every concrete subclass must also be
    /// listed in an XmlInclude below.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ServiceResponseSuccess))]
    [XmlInclude(typeof(ServiceResponseFailure))]
    [XmlInclude(typeof(ServiceResponseSettings))]
    [XmlInclude(typeof(ServiceResponseResult))]
    [XmlInclude(typeof(ServiceResponseReadCloudLabels))]
    [XmlInclude(typeof(ServiceResponseReadPersistentVariables))]
    [XmlInclude(typeof(ServiceResponseProgressiveData))]
    [XmlInclude(typeof(ServiceResponseCloudInfo))]
    public abstract class ServiceResponse
    {
        public int Id { get; set; }

        public ServiceResponse()
        {
            this.Id = System.Threading.Interlocked.Increment(ref _globalId);
        }
        private static int _globalId = 0;
    }

    [Serializable]
    public class ServiceResponseSuccess : ServiceResponse
    {
    }

    [Serializable]
    public class ServiceResponseFailure : ServiceResponse, INamedPipeMessage
    {
        public ServiceResponseFailure() { }
        public string Message { get; set; }
    }

    [Serializable]
    public class ServiceResponseSettings : ServiceResponse
    {
        public DeploymentConfiguration[] DeploymentConfigurations { get; set; }
        public DeviceSettings DeviceSettings { get; set; }
        public DeviceStatus DeviceStatus { get; set; }
        public SerializableKeyValuePair<string, PlayerProfile>[] PlayerProfiles { get; set; }
    }

    /// <summary>
    /// A reply that carries its own outcome; a new instance reports failure until the service
    /// sets Success.
    /// </summary>
    [Serializable]
    public class ServiceResponseResult : ServiceResponse
    {
        public bool Success { get; set; }
        public string FailureMessage { get; set; }
    }

    [Serializable]
    public class ServiceResponseReadCloudLabels : ServiceResponseResult
    {
        public SerializableDictionary<string, string> CloudLabels { get; set; }
    }

    [Serializable]
    public class ServiceResponseReadPersistentVariables : ServiceResponseResult
    {
        public SerializableDictionary<Guid, SerializableDictionary<string, string>> SignVariables { get; set; }
    }

    [Serializable]
    public class ServiceResponseProgressiveData : ServiceResponse
    {
        public System.Collections.Generic.List<ContentManager.DataModel.Progressive.ProgressiveJackpots> ProgressiveData { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    [Serializable]
    public class ServiceResponseCloudInfo : ServiceResponse
    {
        public string AccessToken { get; set; }
        public string DeviceId { get; set; }
    }
}
