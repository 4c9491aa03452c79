using ZALVATRO.CmCpWebShared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using static Logging;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ContentManager.UI.Settings
{
    /// <summary>
    /// Application settings for ContentManager
    /// </summary>
    [Serializable]
    [XmlRoot("ContentManagerSettings")]
    public class ContentManagerSettingsLegacy : ContentManagerSettings
    {
        /// <summary>
        /// Connections must stay a List, because the setter casts any assigned list to List and
        /// throws for other IList types.
        /// </summary>
        private List<ConnectionInfo> _connections = new List<ConnectionInfo>();

        #region Constructor

        /// <summary>
        /// Needed for serializing 
        /// </summary>
        public ContentManagerSettingsLegacy()
        {

            // Defaults used when a settings file omits these elements, since the serializer calls
            // this constructor before reading.
            ContentStoreServer = "contentstore.sample-vendor.example";
            FailedAuthenticationBehavior = FailedAuthBehavior.Default;
            // Zero is the autosave default when the file has no AutosaveIntervalMinutes element.
            AutosaveInterval = 0;
        }

        #endregion Constructor

        #region properties

        /// <summary>
        /// List of <see cref="ConnectionInfo" objects that represent a list of databases that are to be loaded on startup
        /// </summary>
        [XmlIgnore]
        public IList<ConnectionInfo> Connections
        {
            get
            {
                return _connections;
            }
            set
            {
                _connections = (List<ConnectionInfo>)value;
            }
        }

        /// <summary>
        /// Indicates whether this user will attempt to connect to the content store FTP server at startup.
        /// </summary>
        public bool ContentStoreIntegrationEnabled { get; set; }

        /// <summary>
        /// Actual value of the FTP server to be connected to
        /// </summary>
        public string ContentStoreServer { get; set; }

        /// <summary>
        /// How the user should be prompted for login
        /// based on authentication failure
        /// </summary>
        public FailedAuthBehavior FailedAuthenticationBehavior { get; set; }

        /// <summary>
        /// Time the application should wait before automatically saving
        /// </summary>
        [XmlElement("AutosaveIntervalMinutes")]
        public virtual int AutosaveInterval { get; set; }

        /// <summary>
        /// <see cref="ConnectionInfo"/> objects converted to an array to make
        /// them easier to serialize
        /// </summary>
        [XmlArray("Connections")]
        public virtual ConnectionInfo[] SerializableConnections
        {
            get
            {
                // Connections is ignored by the serializer and written through this array copy
                // instead; changing the array does not change the list.
                var value = new ConnectionInfo[Connections.Count];
                Connections.CopyTo(value, 0);

                return value;
            }

            set
            {
                // Deserializing replaces the whole connection list; a null array would throw here.
                Connections.Clear();
                foreach (var connection in value)
                    Connections.Add(connection);
            }
        }

        #endregion properties

        /// <summary>
        /// Looks to see if an .XML configuration file exists and attempts
        /// to load and return it; otherwise returns null.
        /// </summary>
        public static ContentManagerSettingsLegacy LegacySettings
        {
            get
            {
                // Serializes file reads so two callers never parse the file at once; each call
                // reads the file again.
                lock (_lock)
                {
                    ContentManagerSettingsLegacy settings = null;
                    try
                    {
                        var path = Paths.ContentManagerLegacySettingsPath;
                        if (File.Exists(path))
                        {
                            var saveContents = new XmlSerializer<ContentManagerSettingsLegacy>();
                            settings = saveContents.FromFile(path);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Exception reading " + Paths.ProductName + " settings file.", ex);
                    }

                    return settings;
                }
            }
        }
    }
}
