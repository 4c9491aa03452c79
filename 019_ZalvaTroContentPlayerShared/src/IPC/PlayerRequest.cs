/*
 * Defines the XML-serializable messages that the Content Player server sends to a client over the
 * pipe. Every message derives from the abstract PlayerRequest, which numbers each instance from a
 * process-wide counter and carries a free-form string dictionary. XmlSerializer cannot write
 * IDictionary or KeyValuePair, so such members are marked XmlIgnore and mirrored by string-pair
 * array properties that the serializer uses instead. A serializer built for PlayerRequest can
 * write and read only the subclasses named in the base class's XmlInclude list. Most subclasses
 * are plain property bags.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZALVATRO.PlayerSoftwareUpdate;

namespace ZalvaTro.ContentPlayerShared.IPC
{
    /// <summary>
    /// Messages sent from Content Player Server to Content Player Client.
    /// </summary>
    /// <remarks>
    /// <para>
    /// To add a new request type:
    /// <list type="bullet">
    /// <item>
    /// Declare a new class which derives this class.
    /// </item>
    /// </list>
    /// </para>
    /// </remarks>
    [Serializable]
    [XmlInclude(typeof(PlayerRequestUpdateSettings))]
    [XmlInclude(typeof(PlayerRequestDeploymentProgress))]
    [XmlInclude(typeof(PlayerRequestServiceMessage))]
    [XmlInclude(typeof(PlayerRequestActiveConfigurationChanged))]
    [XmlInclude(typeof(PlayerRequestSoftwareUpdateProgress))]
    [XmlInclude(typeof(PlayerRequestRestart))]
    [XmlInclude(typeof(PlayerRequestCommandReceived))]
    [XmlInclude(typeof(PlayerRequestRollLog))]
    [XmlInclude(typeof(PlayerRequestSetProgressiveData))]
    [XmlInclude(typeof(PlayerRequestUpdateFile))]
    [XmlInclude(typeof(PlayerRequestPersistentVariablesRemoved))]
    [XmlInclude(typeof(PlayerRequestLicenseActivationResult))]
    [XmlInclude(typeof(PlayerRequestLicenseStateChanged))]
    [XmlInclude(typeof(PlayerRequestTokenReceived))]
    [XmlInclude(typeof(PlayerRequestCloudConnectionChanged))]
    [XmlInclude(typeof(PlayerRequestClearCache))]
    [XmlInclude(typeof(PlayerRequestCloudLabelsUpdated))]
    public abstract class PlayerRequest
    {
        /// <summary>
        /// Assigned from _globalId in the constructor, so it is unique and increasing within one
        /// process only. When XmlSerializer rebuilds a request, it runs the constructor, which
        /// takes a fresh number, and then overwrites Id with the value read from the XML.
        /// </summary>
        public int Id { get; set; }
        private IDictionary<String, String> _attributes = new Dictionary<String, String>();

        public PlayerRequest()
        {
            // Interlocked makes the increment atomic, so requests constructed at the same time on
            // different threads still get distinct Ids; the first request in a process gets 1.
            this.Id = System.Threading.Interlocked.Increment(ref _globalId);
        }
        private static int _globalId = 0;


        /// <summary>
        /// Hidden from XmlSerializer, which cannot serialize IDictionary; SerializedAttributes
        /// carries the same data on the wire.
        /// </summary>
        [XmlIgnore]
        public virtual IDictionary<String, String> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        /// <summary>
        /// Wire form of Attributes: one two-element {key, value} array per entry, written under an
        /// Attributes element. Each read builds a new array, so editing the returned array does not
        /// change the dictionary.
        /// </summary>
        [XmlArray("Attributes")]
        public virtual String[][] SerializedAttributes
        {
            get
            {
                // One slot per key; for {"ChannelId": "7"} the result is [["ChannelId", "7"]],
                // ordered as the dictionary enumerates.
                var serializableAttributes = new String[_attributes.Keys.Count][];
                int i = 0;
                foreach (var keyValuePair in _attributes)
                {
                    serializableAttributes[i] = new String[2] { keyValuePair.Key, keyValuePair.Value };
                    i++;
                }
                return serializableAttributes;
            }
            set
            {
                // Recreates the dictionary if Attributes was set to null, so the Clear below has a
                // dictionary to act on.
                if (_attributes == null)
                {
                    _attributes = new Dictionary<String, String>();
                }
                // Replaces rather than merges: existing entries are dropped first. A null array
                // leaves the dictionary empty, and a repeated key keeps the value of its last
                // occurrence because the indexer overwrites.
                _attributes.Clear();
                if (value != null)
                {
                    foreach (var serializableAttribute in value)
                    {
                        // Only elements 0 and 1 of each inner array are read, so extra elements
                        // are ignored, and an inner array with fewer than two elements throws
                        // IndexOutOfRangeException.
                        string key = serializableAttribute[0];
                        string attributeValue = serializableAttribute[1];
                        _attributes[key] = attributeValue;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the concrete type name and Id, such as "PlayerRequestRestart [ID=5]"; subclasses
        /// that override ToString append their own details to this text.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().Name);
            sb.Append(" [ID=");
            sb.Append(this.Id);
            sb.Append("]");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Reports removed persistent variables as (Guid, name) pairs held in a HashSet, so a pair that
    /// appears twice is kept once.
    /// </summary>
    [Serializable]
    public class PlayerRequestPersistentVariablesRemoved : PlayerRequest
    {
        [XmlIgnore]
        public HashSet<KeyValuePair<Guid, string>> RemovedVariables { get; set; }

        /// <summary>
        /// XmlSerializer cannot write KeyValuePair, so each entry becomes a two-element
        /// {guid, name} array.
        /// </summary>
        [XmlArray("RemovedVariables")]
        public String[][] SerializedRemovedVariables
        {
            get
            {
                // A null set maps to a null array, and the setter maps a null array back to null.
                if (RemovedVariables == null)
                {
                    return null;
                }
                var serializableVariables = new String[RemovedVariables.Count][];
                int i = 0;
                foreach (var keyValuePair in RemovedVariables)
                {
                    // Guid.ToString writes the default hyphenated form, which new Guid(string) in
                    // the setter parses back.
                    serializableVariables[i] = new String[2] { keyValuePair.Key.ToString(), keyValuePair.Value };
                    i++;
                }
                return serializableVariables;
            }
            set
            {
                if (value == null)
                {
                    RemovedVariables = null;
                    return;
                }
                var removedVariables = new HashSet<KeyValuePair<Guid, string>>();
                foreach (var serializableVariable in value)
                {
                    // A malformed first element makes new Guid throw FormatException, which fails
                    // the whole conversion; duplicate pairs collapse to one entry in the set.
                    removedVariables.Add(new KeyValuePair<Guid, string>(new Guid(serializableVariable[0]), serializableVariable[1]));
                }
                RemovedVariables = removedVariables;
            }
        }
    }

    [Serializable]
    public class PlayerRequestUpdateSettings : PlayerRequest
    {
        public DeviceSettings DeviceSettings { get; set; }

        public DeviceStatus DeviceStatus { get; set; }

        public ProfileUpdate[] Profiles { get; set; }

        public DeploymentConfiguration[] DeploymentConfigurations { get; set; }
    }

    /// <summary>
    /// Not a request itself: each entry describes one profile inside
    /// PlayerRequestUpdateSettings.Profiles. The embedded ActiveConfigurationChanged request is a
    /// PlayerRequest, so it takes its own Id when it is created.
    /// </summary>
    [Serializable]
    public class ProfileUpdate
    {
        public string ProfileName { get; set; }

        public ProfileSettings Settings { get; set; }

        public ProfileStatus Status { get; set; }

        public PlayerRequestActiveConfigurationChanged ActiveConfigurationChangeRequest { get; set; }
    }

    [Serializable]
    public class PlayerRequestDeploymentProgress : PlayerRequest
    {
        private String _message = null;
        private String _channelId = null;

        public String Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public String ChannelId
        {
            get { return _channelId; }
            set { _channelId = value; }
        }

        /// <summary>
        /// Appends the message and DeploymentUtil.ForWhat of the channel id, separated by tabs,
        /// after the base type-and-Id text.
        /// </summary>
        public override String ToString()
        {
            return base.ToString() + "\tMessage: " + this.Message + "\t[" + DeploymentUtil.ForWhat(this.ChannelId) + "]";
        }

        /// <summary>
        /// Set to local time when the object is constructed. On the receiving side, the
        /// deserialized value replaces that construction-time stamp, so it reflects when the sender
        /// created the message.
        /// </summary>
        public DateTime Time { get; set; } = DateTime.Now;
    }

    [Serializable]
    public class PlayerRequestServiceMessage : PlayerRequest
    {
        public PlayerRequestServiceMessage() { }

        public const string AttributeNameChannelId = "ChannelId";
        public const string AttributeNameTimeoutUntil = "TimeoutUntil";
        public const string MessageTypeDeployment = "Deployment";
        public const string MessageTypeLogUpload = "LogUpload";
        public const string MessageTypeLogUploadToCloud = "LogUploadToCloud";
        public const string MessageTypeStatusUpload = "StatusUpload";

        private string _text;
        private string _messageType;
        private bool _isError;

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public string MessageType
        {
            get { return _messageType; }
            set { _messageType = value; }
        }

        public bool IsError
        {
            get { return _isError; }
            set { _isError = value; }
        }

        /// <summary>
        /// Labels the text "error" or "message" from IsError, for example
        /// "PlayerRequestServiceMessage [ID=3]\tService error: disk full".
        /// </summary>
        public override string ToString()
        {
            var errorString = _isError ? "error" : "message";
            return base.ToString() + "\tService " + errorString + ": " + _text;
        }
    }

    [Serializable]
    public class PlayerRequestActiveConfigurationChanged : PlayerRequest
    {
        public ContentManager.DataModel.DeploymentData.RestartBehavior InterruptionBehavior { get; set; }

        public DateTime? PlayWhen { get; set; }

        public string ProfileName { get; set; }

        public bool WakeUpPlayer { get; set; }
    }

    [Serializable]
    public class PlayerRequestSoftwareUpdateProgress : PlayerRequest
    {
        public string Message { get; set; }

        public SoftwareUpdateState State { get; set; }
    }

    [Serializable]
    public class PlayerRequestClearCache : PlayerRequest
    {
        public bool RestartPlayer { get; set; }
    }

    [Serializable]
    public class PlayerRequestRestart : PlayerRequest
    {
        public string ProfileName { get; set; }

        public PlayerCloseReason Reason { get; set; }

        public string ReasonMessage { get; set; }
    }

    [Serializable]
    public class PlayerRequestCommandReceived : PlayerRequest
    {
        private PlayerCommand _playerCommand;

        public PlayerCommand PlayerCommand
        {
            get { return _playerCommand; }
            set { _playerCommand = value; }
        }
    }

    [Serializable]
    public class PlayerRequestRollLog : PlayerRequest
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; because the LogFileType
        /// constructor below is also declared, this one must be written out explicitly.
        /// </summary>
        public PlayerRequestRollLog() { }

        public PlayerRequestRollLog(ZalvaTro.Base.LogFileType logTypesToUpload)
        {
            LogTypes = logTypesToUpload;
        }

        public ZalvaTro.Base.LogFileType LogTypes { get; set; }
    }

    [Serializable]
    public class PlayerRequestSetProgressiveData : PlayerRequest
    {
        private List<ContentManager.DataModel.Progressive.ProgressiveJackpots> _progressiveData;
        private DateTime _updateTime;

        public List<ContentManager.DataModel.Progressive.ProgressiveJackpots> ProgressiveData
        {
            get { return _progressiveData; }
            set { _progressiveData = value; }
        }

        public DateTime UpdateTime
        {
            get { return _updateTime; }
            set { _updateTime = value; }
        }
    }

    [Serializable]
    public class PlayerRequestUpdateFile : PlayerRequest
    {
        public string Path { get; set; }
    }

    [Serializable]
    public class PlayerRequestLicenseActivationResult : PlayerRequest
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public DeviceSettings DeviceSettings { get; set; }

        public DeviceStatus DeviceStatus { get; set; }
    }

    [Serializable]
    public class PlayerRequestLicenseStateChanged : PlayerRequest
    {
        public string OldState { get; set; }

        public string NewState { get; set; }
    }

    [Serializable]

    public class PlayerRequestTokenReceived : PlayerRequest
    {
        public string AccessToken { get; set; }

        public string DeviceId { get; set; }
    }

    [Serializable]
    public class PlayerRequestCloudConnectionChanged : PlayerRequest
    {
        public bool IsConnected { get; set; }
    }

    [Serializable]
    public class PlayerRequestCloudLabelsUpdated : PlayerRequest
    {
        public SerializableDictionary<string, string> CloudLabels { get; set; }
    }
}
