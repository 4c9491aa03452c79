using System;
using System.Collections.Generic;
using System.IO;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.Download;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// What a status upload sent: its time, the files and the error, when there was one.
    /// </summary>
    public class StatusUploadInfo
    {
        public DateTime UploadTime { get; set; }
        public IEnumerable<string> Files { get; set; } = new string[0];
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Uploads the status file and screenshot to the remote status folder, one file after
    /// another, once the client is connected.
    /// </summary>
    internal class StatusUploader : BaseUploader
    {
        private readonly Queue<string> _pending = new Queue<string>();
        private string _deploymentId;

        public StatusUploader(RemoteDeployClient client) : base(client)
        {
            client.PlayLogFileUploadComplete += Client_UploadComplete;
        }

        public StatusUploadInfo UploadInfo { get; private set; }

        public void Upload(List<string> files, DateTime dtUtc, DateTime lastUploadTimeUtc, string deploymentId)
        {
            _deploymentId = deploymentId;
            UploadInfo = new StatusUploadInfo { UploadTime = dtUtc, Files = files };
            foreach (var file in files)
            {
                if (File.Exists(file))
                {
                    _pending.Enqueue(file);
                }
            }
            UploadClient.Connect();
        }

        protected override void HandleClientReady()
        {
            UploadNext();
        }

        private void Client_UploadComplete(object sender, RemoteDeployFileTransferEventArgs e)
        {
            UploadNext();
        }

        private void UploadNext()
        {
            string next;
            lock (_lock)
            {
                next = _pending.Count > 0 ? _pending.Dequeue() : null;
            }
            try
            {
                if (next == null)
                {
                    OnCompleted(EventArgs.Empty);
                    return;
                }
                OnProgress("Uploading " + Path.GetFileName(next));
                UploadClient.UploadStatus(_deploymentId, next);
            }
            catch (Exception ex)
            {
                UploadInfo.ErrorMessage = ex.Message;
                OnError(new DeploymentErrorEventArgs("Error uploading status: " + ex.Message, ex));
            }
        }

        protected override void HandleClientDisposing(RemoteDeployClient client)
        {
            client.PlayLogFileUploadComplete -= Client_UploadComplete;
        }
    }
}
