/*
 * Uploads per-profile status XML, and optionally channel file information, to the web services on
 * a background task. ExecuteAsync does the quick work on the caller's thread: it checks the
 * connection, stamps the upload time, cleans the device and snapshots one status element per
 * profile. The task then registers the player if needed, posts each snapshot and, if all posts
 * succeeded, posts file information in chunks. A 404 from a status post clears the stored
 * registration and repeats the whole upload once. Each attempt ends in a "StatusUpload" broadcast,
 * except an attempt ended by a 404, which returns without one.
 */
using ContentManager.Util;
using ContentManager.DataModel;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.WebServicesClient;
using ZalvaTro.WebServicesShared;
using static Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml;

namespace ContentPlayerService
{
    internal class ZalvatroServicesStatusUploader : ZalvatroServicesUploaderBase
    {
        public ZalvatroServicesStatusUploader(ZalvatroServicesUploadManager zalvatroSvcsUploader) : base(zalvatroSvcsUploader)
        {
        }

        public void ExecuteAsync(bool includeFileInfo)
        {
            // Without connection properties nothing is uploaded and the upload time is not
            // stamped.
            if (ConnectionProperties == null)
            {
                string message = "Can't upload status: ZalvaTro Services connection properties not set.";
                Logger.Error(message);
                BroadcastMessage("StatusUpload", message, null, true);
                return;
            }

            // The time is stamped before any network call, so a failed upload still updates the
            // recorded upload time.
            ZalvatroServicesManager.UpdateStatusUploadTime(DateTime.UtcNow);

            CleanDevice(false); // BugBFS-953 (Memory leakage) Clean profiles, because deployment might get changed during previous upload

            // BugZalvaTroCMS-1865 Isolate slow/failed status upload by profiles
            var profileStatusNodes = new List<Tuple<string, XmlElement>>();
            var statusContainer = ZalvatroServicesManager.StatusItemsContainer;
            foreach (var kv in ZalvatroServicesManager.AllProfiles)
            {
                // The default profile is passed as null so StatusXmlForProfile selects it
                // explicitly; other profiles keep their key.
                string profileName = Paths.IsDefaultProfile(kv.Key) ? null : kv.Key; // Pass null to explicitly select default profile 
                // Status XML is built here on the calling thread, so the background task posts
                // this snapshot even if profiles change afterwards.
                var profileNode = statusContainer.StatusXmlForProfile(profileName, "SignageStatus");
                profileStatusNodes.Add(new Tuple<string, XmlElement>(profileName, profileNode));
            }

            // The task is neither awaited nor stored; ExecuteStatusUpload catches all exceptions
            // so none escape the task.
            Task.Factory.StartNew(() =>
            {
                ExecuteStatusUpload(includeFileInfo, profileStatusNodes);
            });
        }

        private void ExecuteStatusUpload(bool includeFileInfo, List<Tuple<string, XmlElement>> profileStatusNodes)  
        {
            try
            {
                var playerClient = CreateZalvaTroServicesPlayerClient(ConnectionProperties);
                bool clearRegistrationAndTryAgain;
                // A second attempt runs only after a 404 on the first, reusing the same client and
                // snapshots; its own retry flag is not checked, so there is at most one retry.
                ExecuteStatusUploadInternal(includeFileInfo, profileStatusNodes, playerClient, out clearRegistrationAndTryAgain);
                if (clearRegistrationAndTryAgain)
                {
                    ZalvatroServicesManager.ClearPlayerRegistrationInfo();
                    ExecuteStatusUploadInternal(includeFileInfo, profileStatusNodes, playerClient, out clearRegistrationAndTryAgain); 
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Status upload: unexpected exception.", ex);
            }
        }

        private void ExecuteStatusUploadInternal(bool includeFileInfo, List<Tuple<string, XmlElement>> profileStatusNodes, 
            PlayerWebApiClient playerClient, out bool clearRegistrationAndTryAgain)  
        {
            clearRegistrationAndTryAgain = false;

            ZalvaTro.WebServicesShared.PlayerProfile playerProfile = null;
            try
            {
                // A registration failure is broadcast as an error and ends this attempt before any
                // status is posted.
                playerProfile = EnsurePlayerRegistered(playerClient, ConnectionProperties);
            }
            catch (Exception ex)
            {
                Logger.Error("Error uploading status.", ex);
                BroadcastMessage("StatusUpload", "Error uploading status: " + ex.Message, null, true);
                return;
            }

            bool haveError = false;
            string uploadResult = string.Empty;
            try
            {
                string byPlayerSerial = playerProfile.PublicId.ToString();
                foreach(var kv in profileStatusNodes)
                {
                    try
                    {
                        playerClient.PostProfileStatus(byPlayerSerial, kv.Item1, kv.Item2);
                    }
                    catch (BasicHttpResponseException httpRespEx)
                    {
                        // A 404 means the server does not know this player: stop at once with no
                        // broadcast and let the caller clear registration and retry.
                        if (httpRespEx.StatusCode == HttpStatusCode.NotFound)
                        {
                            Logger.Info("Status upload: Player not registered on server. Attempting to re-register.");
                            clearRegistrationAndTryAgain = true;  // BugZalvaTroCMS-2286
                            return;
                        }
                        // Any other HTTP error is recorded and the loop moves on to the next
                        // profile, so one failing profile does not block the rest.
                        Logger.Error("Error uploading status.", httpRespEx);
                        haveError = true;
                        uploadResult += "Status upload error: " + httpRespEx.Message;
                    }
                }

                if (!haveError)
                    uploadResult += "Status sent.";
            }
            catch (Exception ex)
            {
                // A non-HTTP exception ends the whole status loop, skipping the remaining
                // profiles.
                Logger.Error("Error uploading status.", ex);
                haveError = true;
                uploadResult += "Status upload error: " + ex.Message;
            }

            // File info is sent only when every status post succeeded.
            if (!haveError && includeFileInfo)
            {
                try
                {
                    var fileInfoArray = ZalvatroServicesManager.ChannelFileInfos(DeploymentUtil.AllChannelIds);

                    if (fileInfoArray.Length > 0)
                    {
                        DateTime whenCollected = DateTime.UtcNow;
                        // All chunks share one collection time; for example, 250 entries post as
                        // 100, 100 and 50.
                        foreach(var fileInfoList in SplitFileInfoArray(fileInfoArray, 100)) // BugSVC-16155(Memory leak) Cut array to chunk with 100 items each 
                        {
                            PostFileInfoRequest req = new PostFileInfoRequest()
                            {
                                FileInfoItems = fileInfoList,
                                WhenCollected = whenCollected
                            };

                            playerClient.PostFileInfo(playerProfile.PublicId.ToString(), req);
                        }   

                        uploadResult += " File info sent.";
                    }
                    else
                    {
                        uploadResult += " No file info sent."; // BugBFS-856
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error uploading file info.", ex);
                    haveError = true;
                    uploadResult += " File info upload error: " + ex.Message;
                }
            }

            // After a full success with files the message reads "Status sent. File info sent.";
            // haveError marks the broadcast as an error.
            BroadcastMessage("StatusUpload", uploadResult, null, haveError);
        }

        // BugSVC-16155(Memory leak) Cut array to chunk with 100 items each
        private static IEnumerable<List<ContentFileInfo>> SplitFileInfoArray(ContentFileInfo[] fiArray, int length)
        {
            // A null or empty array gives no chunks; otherwise a chunk closes each time length
            // items have been added, and a shorter remainder becomes the last chunk.
            var chunkList = new List<List<ContentFileInfo>>();
            if (fiArray != null && fiArray.Length > 0)
            {
                var list = new List<ContentFileInfo>();
                for (int ndx = 0; ndx < fiArray.Length; ndx++)
                {
                    list.Add(fiArray[ndx]);
                    if ((ndx + 1) % length == 0)
                    {
                        chunkList.Add(list);
                        list = new List<ContentFileInfo>();
                    }
                }
                if (list.Count > 0)
                {
                    chunkList.Add(list);
                }
            }
            return chunkList;
        }
    }
}
