using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.Download;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// What a play-log upload sent: its time, the zip uploaded (null when there was nothing new)
    /// and the error, when there was one.
    /// </summary>
    public class PlayLogUploadInfo
    {
        public DateTime UploadTime { get; set; }
        public string LocalFilePath { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Zips the play logs written since the last upload and uploads the zip to the remote play
    /// logs folder.
    /// </summary>
    internal class PlayLogUploader : BaseUploader
    {
        private string _zipPath;
        private string _remoteName;

        public PlayLogUploader(RemoteDeployClient client) : base(client)
        {
            client.PlayLogFileUploadComplete += Client_UploadComplete;
        }

        public PlayLogUploadInfo UploadInfo { get; private set; }

        public void Upload(string logDirectory, DateTime dtUtc, DateTime lastUploadTimeUtc, string deploymentId)
        {
            UploadInfo = new PlayLogUploadInfo { UploadTime = dtUtc };
            var files = new DirectoryInfo(logDirectory).GetFiles()
                .Where(f => f.LastWriteTimeUtc > lastUploadTimeUtc)
                .ToList();
            if (files.Count > 0)
            {
                _remoteName = deploymentId + "_" + dtUtc.ToString("yyyyMMddHHmmss") + ".zip";
                _zipPath = Path.Combine(Path.GetTempPath(), _remoteName);
                File.Delete(_zipPath);
                using (var zip = ZipFile.Open(_zipPath, ZipArchiveMode.Create))
                {
                    foreach (var file in files)
                    {
                        zip.CreateEntryFromFile(file.FullName, file.Name);
                    }
                }
            }
            UploadClient.Connect();
        }

        protected override void HandleClientReady()
        {
            if (_zipPath == null)
            {
                OnCompleted(EventArgs.Empty);
                return;
            }
            try
            {
                OnProgress("Uploading play logs");
                UploadClient.UploadPlayLogs(_zipPath, _remoteName);
            }
            catch (Exception ex)
            {
                UploadInfo.ErrorMessage = ex.Message;
                OnError(new DeploymentErrorEventArgs("Error uploading play logs: " + ex.Message, ex));
            }
        }

        private void Client_UploadComplete(object sender, RemoteDeployFileTransferEventArgs e)
        {
            UploadInfo.LocalFilePath = _zipPath;
            OnCompleted(EventArgs.Empty);
        }

        protected override void HandleClientDisposing(RemoteDeployClient client)
        {
            client.PlayLogFileUploadComplete -= Client_UploadComplete;
        }
    }
}
