using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ContentManager.DataModel;
using static Logging;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
	/// <summary>
	/// Class that encapsulates the functionality to retrieve status data from the player solution items via the file share.
	/// </summary>
	public class LanStatusDataRetriever : IStatusDataRetriever
	{
		#region IStatusDataRetriever members
		
		/// <summary>
		/// Implementation of the <see cref="IStatusDataRetriever.FetchStatusData"/> method.  Retrieves data from the file share.
		/// </summary>
		/// <param name="dataItemsToRetrieve">A selection of the status data items that should be retrieved for the machine represented by this status data.</param>
		/// <param name="connProps">SFTP connect properties used to connect to services.</param>
		/// <param name="statusDataRequests">The requests for machine statuses.</param>
		public IEnumerable<MachineStatusData> FetchStatusData(StatusDataItems dataItemsToRetrieve, SftpConnectionProperties connProps, IEnumerable<MachineStatusDataRequest> statusDataRequests)
		{
			// Every request always gets an entry, even when nothing is found on the share.
			var result = new List<MachineStatusData>();
			foreach (MachineStatusDataRequest request in statusDataRequests)
			{
				MachineStatusData data = new MachineStatusData(request);
				if ((dataItemsToRetrieve & StatusDataItems.Status) != 0)
				{
					data.StatusElement = CurrentStatusFromShareAsXml(request);
					// Set to now even when no status file exists and StatusElement is null.
					data.WhenUpdated = DateTime.Now;
				}

				if ((dataItemsToRetrieve & StatusDataItems.Screenshot) != 0)
				{
					SetScreenshotFromShare(request, data);
				}

				result.Add(data);
			}

			return result;
		}

		#endregion
		
		/// <summary>
		/// Takes a <see cref="MachineStatusDataRequest"/> and loads the associated status xml from the share into an XElement.
		/// </summary>
		/// <param name="statusDataRequest">The request specifying the machine to retrieve the status for</param>
		private static XElement CurrentStatusFromShareAsXml(MachineStatusDataRequest statusDataRequest)
		{
			// we need to roll up the status files from the default profile directory and the signage path, or the Status.xml file of the player directory

			XElement statusDataElement = null;
			string profileOrPlayerDir;
			// In the profile case up to four files are merged in a fixed order: ProfileSettings,
			// ProfileStatus, DeviceSettings, DeviceStatus. The Device files come from the signage
			// path, not the profile directory. Otherwise only Status.xml in the player directory
			// is used, and null is returned when no file or directory exists.
			bool bProfilePathFound = TryGetProfilePathForMachine(statusDataRequest, out profileOrPlayerDir);

			var filenames = new List<string>();
			if (bProfilePathFound)
			{
				string profileSettings = Path.Combine(profileOrPlayerDir, "ProfileSettings.xml");
				string profileStatus = Path.Combine(profileOrPlayerDir, "ProfileStatus.xml");
				string profileDir = Deployment.SignagePath(statusDataRequest.DeploymentIdentifier.DeploymentType, statusDataRequest.DeploymentIdentifier.CustomDeploymentPath, statusDataRequest.DeploymentIdentifier.ComputerName);
				string deviceSettings = Path.Combine(profileDir, "DeviceSettings.xml");
				string deviceStatus = Path.Combine(profileDir, "DeviceStatus.xml");

				if (File.Exists(profileSettings))
				{
					filenames.Add(profileSettings);
				}

				if (File.Exists(profileStatus))
				{
					filenames.Add(profileStatus);
				}

				if (File.Exists(deviceSettings))
				{
					filenames.Add(deviceSettings);
				}

				if (File.Exists(deviceStatus))
				{
					filenames.Add(deviceStatus);
				}
			}
			else if (!String.IsNullOrEmpty(profileOrPlayerDir))
			{
				string profileStatus = Path.Combine(profileOrPlayerDir, "Status.xml");
				if (File.Exists(profileStatus))
				{
					filenames.Add(profileStatus);
				}
			}

			if (filenames.Count > 0)
			{
				statusDataElement = XElementFromFiles(filenames, "PlayerStatus");
			}
			return statusDataElement;
		}
		/// <summary>
		/// A method to combine the contents of a number of files.
		/// </summary>
		/// <param name="fileNames">An <see cref="IEnumerable{String}"/> contains the names of the XML files to combine.</param>
		/// <param name="rootNodeName">The name to use for the root node of the resulting resulting <see cref="XElement"/>.</param>
		private static XElement XElementFromFiles(IEnumerable<string> fileNames, string rootNodeName)
		{
			// Child elements are appended in file order, so an element present in several files
			// appears once per file. A file that is not well-formed XML throws and aborts the
			// whole fetch.
			XDocument statusDoc = XDocument.Parse(String.Format("<{0}></{0}>", rootNodeName));

			// append all the nodes of all the documents into the root node of this doc
			foreach (var filename in fileNames)
			{
				foreach (XElement element in XDocument.Load(filename).Root.Elements())
				{
					// These elements already have a parent, so Add attaches copies.
					statusDoc.Root.Add(element);
				}
			}

			return statusDoc.Root; // <- don't return the doc, just the root element
		}

		/// <summary>
		/// Given a <see cref="MachineStatusDataRequest"/>, gets a screenshot from the player service log path and sets it ona <see cref="MachineStatusData"/>
		/// </summary>
		/// <param name="statusRequest">The request for the machine screenshot retrieval</param>
		/// <param name="machineStatusData">The <see cref="MachineStatusData"/> to set the screenshot on if one is found</param>
		private static void SetScreenshotFromShare(MachineStatusDataRequest statusRequest, MachineStatusData machineStatusData)
		{
		    DateTime screenshotDateTime = DateTime.MinValue;

			//get screenshot from logs and set it as profile data
			string tempScreenshotFilePath;

            // Screenshots are looked up under the player service log path, not the signage path.
            string screenshotPlayerSubDir = Deployment.ContentPlayerServiceLogPath(statusRequest.DeploymentIdentifier.DeploymentType, statusRequest.DeploymentIdentifier.CustomDeploymentPath, statusRequest.DeploymentIdentifier.ComputerName);
		    string screenshotToUsePath = Path.Combine(screenshotPlayerSubDir, "screenshot.png");
            if (File.Exists(screenshotToUsePath))
		        {
		            DateTime lastModified = File.GetLastWriteTime(screenshotToUsePath);
		            if (lastModified > screenshotDateTime)
		            {
                        // The screenshot is read from a temporary copy, and the copy is deleted in
                        // every case. The timestamp is set only when reading succeeds.
                        tempScreenshotFilePath = Path.GetTempFileName();
                        try
                        {
                            File.Copy(screenshotToUsePath, tempScreenshotFilePath, true);
                            machineStatusData.SetScreenshotFromTempFile(tempScreenshotFilePath);

                            machineStatusData.ScreenshotTimeStamp = lastModified;
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn("Exception while copying image to temporary file \"" + tempScreenshotFilePath + "\".", ex);
                        }
                        finally
                        {
                            try
                            {
                                File.Delete(tempScreenshotFilePath);
                            }
                            catch (Exception ex)
                            {
                                Logger.Warn("Unable to delete temporary image file at \"" + tempScreenshotFilePath + "\".", ex);
                            }
                        }
                    }
                }
		}

		/// <summary>
		/// Attempts to get the profile paths for a given machine/deployment, both the path its settings are under and it's signage path (player path)
		/// </summary>
		/// <param name="statusDataRequest">The status data request that contains the deployment information</param>
		/// <param name="profileOrPlayerDir">An out param indicating the directory path that should be used</param>
		/// <returns>true if the profile directory is found, otherwise false.</returns>
		private static bool TryGetProfilePathForMachine(MachineStatusDataRequest statusDataRequest, out string profileOrPlayerDir)
		{
			// Example: signage path "S" gives "S\Profiles\(default)". When that is missing, "S" is
			// returned with false if it exists, otherwise null.
			string profileName = "(default)";

			string playerSubDir = Deployment.SignagePath(statusDataRequest.DeploymentIdentifier.DeploymentType, statusDataRequest.DeploymentIdentifier.CustomDeploymentPath, statusDataRequest.DeploymentIdentifier.ComputerName);

			profileOrPlayerDir = Path.Combine(playerSubDir, "Profiles", profileName);

			if (Directory.Exists(profileOrPlayerDir))
			{
				return true;
			}

			profileOrPlayerDir = Directory.Exists(playerSubDir) ? playerSubDir : null;

			return false;
		}
	}
}
