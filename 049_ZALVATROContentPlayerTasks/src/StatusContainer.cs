/*
 * Builds one combined status XML element per profile by serializing six entities, namely the
 * deployment settings and status of the profile's channel, the profile's settings and status, and
 * the device settings and status, then copying their top-level children under a single root. The
 * element is returned for upload or written to a file without an XML declaration. The device
 * objects and managers are passed in once and shared by every call;
 * DeploymentConfigurationForProfile uses the same profile-to-channel lookup, and
 * StatusUpdatedSince compares a profile's status time.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using static Logging;
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;

namespace ZALVATRO.ContentPlayerTasks
{
    internal class StatusContainer
    {
        /// <summary>
        /// Default root name; the status uploader asks for "SignageStatus" instead.
        /// </summary>
        private const string PlayerStatusElementName = "PlayerStatus";

        private readonly DeviceSettings _deviceSettings;
        private readonly DeviceStatus _deviceStatus;
        private readonly PlayerProfileManager _profileManager;
        private readonly DeploymentConfigurationManager _deploymentManager;

        public StatusContainer(DeviceSettings deviceSettings, DeviceStatus deviceStatus, PlayerProfileManager profileManager, DeploymentConfigurationManager deploymentManager)
        {
            _deviceSettings = deviceSettings;
            _deviceStatus = deviceStatus;
            _profileManager = profileManager;
            _deploymentManager = deploymentManager;
        }

        public XmlElement StatusXmlForProfile(string profileName, string rootNodeName = PlayerStatusElementName)
        {
            ProfileSettings settings = _profileManager.SettingsFor(profileName);
            ProfileStatus status = _profileManager.StatusFor(profileName);

            // A profile without a channel override passes a null id; when no configuration is
            // found, both deployment entities are null and contribute no nodes.
            string channelId = settings.ChannelOverride?.ChannelId;
            var config = _deploymentManager.FindConfiguration(channelId);

            DeploymentSettings deploySettings = config?.Settings;
            DeploymentStatus deployStatus = config?.Status;
            return GetXmlNodeForEntities(deploySettings, deployStatus, settings, status, _deviceSettings, _deviceStatus, rootNodeName);
        }

        public bool WriteCombinedStatusToFile(string targetFilePath, string profileName)
        {
            bool success = false;

            XmlElement combinedElement = StatusXmlForProfile(profileName, PlayerStatusElementName);
            if (combinedElement != null)
            {
                // Fixing BugBFS-542  Include all entities on the same level in the status file
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                // XmlWriter.Create replaces any existing file at the path; the using block flushes
                // and closes it before success is set.
                using (XmlWriter writer = XmlWriter.Create(targetFilePath, settings))
                {
                    combinedElement.WriteTo(writer);
                }
                success = true;
            }

            return success;
        }

        public static XmlElement GetXmlNodeForEntities(DeploymentSettings deploymentSettings, DeploymentStatus deploymentStatus, ProfileSettings profileSettings, 
            ProfileStatus profileStatus, DeviceSettings deviceSettings, DeviceStatus deviceStatus, string rootNodeName)
        {
            // The order of this list fixes the node order in the output: deployment settings
            // first, device status last.
            List<XmlDocument> listOfDocuments = new List<XmlDocument>();

            // Fixing BugBFS-542  Include all entities on the same level in the status file
            listOfDocuments.Add(StatusDataToXmlDocument<DeploymentSettings>(deploymentSettings));
            listOfDocuments.Add(StatusDataToXmlDocument<DeploymentStatus>(deploymentStatus));
            listOfDocuments.Add(StatusDataToXmlDocument<ProfileSettings>(profileSettings));
            listOfDocuments.Add(StatusDataToXmlDocument<ProfileStatus>(profileStatus));
            listOfDocuments.Add(StatusDataToXmlDocument<DeviceSettings>(deviceSettings));
            listOfDocuments.Add(StatusDataToXmlDocument<DeviceStatus>(deviceStatus));

            XmlDocument combinedDataDoc = new XmlDocument();
            // The root is created even when every entity is null, so the result is an element that
            // may simply have no children.
            combinedDataDoc.AppendChild(combinedDataDoc.CreateElement(rootNodeName));

            foreach (XmlDocument statusDoc in listOfDocuments)
            {
                // A null entity gives an empty document with no DocumentElement, which this check
                // skips.
                if (statusDoc != null && statusDoc.DocumentElement != null)
                {
                    foreach (XmlNode node in statusDoc.DocumentElement.ChildNodes)
                    {
                        // Fixing BugBFS-1158  Suppress warning appears on all CMS-Players after latest CMS-Server release
                        XmlNode clonedNode = combinedDataDoc.ImportNode(node, true);
                        combinedDataDoc.DocumentElement.AppendChild(clonedNode);
                    }
                }
            }

            return combinedDataDoc.DocumentElement;
        }


        /// <summary>
        /// Check if player status updated since specified time. Is used to determine if status
        /// should be uploaded.
        /// </summary>
        public bool StatusUpdatedSince(DateTime utcLastStatusUploadTime, string profileName)
        {
            bool updated = false;
            // With no profile manager the answer is false. The comparison is strict, so a status
            // updated exactly at the last upload time counts as not updated; DateTime comparison
            // uses ticks only, so WhenUpdated must be UTC like the argument.
            if (_profileManager != null)
            {
                // BugZalvaTroCMS-2610 Player (Android) do not send "Last Status Upload Time" ...
                updated = _profileManager.StatusFor(profileName).WhenUpdated > utcLastStatusUploadTime; 
            }

            return updated;
        }

        public DeploymentConfiguration DeploymentConfigurationForProfile(string profileName)
        {
            // Same channel lookup as StatusXmlForProfile; returns null when the profile's channel
            // has no configuration.
            string channelId = _profileManager.SettingsFor(profileName).ChannelOverride?.ChannelId;
            return _deploymentManager.FindConfiguration(channelId);
        }

        private static XmlDocument StatusDataToXmlDocument<T>(T statusData) where T:class
        {
            XmlDocument doc = new XmlDocument();
            // A null entity yields an empty document rather than null, so the caller's list never
            // holds null.
            if (statusData != null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    XmlSerializer<T> statusWriter = new XmlSerializer<T>();
                    statusWriter.ToStream(statusData, stream);
                    // Rewinds after writing so Load reads the serialized XML from the start.
                    stream.Seek(0, SeekOrigin.Begin);
                    doc.Load(stream);
                }
            }

            return doc;
        }
    }
}
