using System;
using ContentManager.DataModel;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.Download;
using ZalvaTro.Download.Layers;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Checks the remote commands folder of a deployment for new command files, downloading them
    /// through a RemoteDeployClient that checks commands only.
    /// </summary>
    internal class RemoteCommandClient : IDisposable
    {
        private readonly RemoteDeployClient _client;
        private readonly string _deploymentId;
        private bool _isDone;

        public RemoteCommandClient(SftpConnectionProperties connectionProperties, string deploymentId, ILayerFactory layerFactory)
        {
            _deploymentId = deploymentId;
            _client = new RemoteDeployClient(layerFactory)
            {
                ConnectionProperties = (SftpConnectionProperties)connectionProperties.Clone(),
                CheckEntity = RemoteDeployClient.Entity.Commands,
            };
        }

        public TimeSpan Timeout { get => _client.Timeout; set => _client.Timeout = value; }
        public TimeSpan PreferredChunkTransferDuration { get => _client.PreferredChunkTransferDuration; set => _client.PreferredChunkTransferDuration = value; }
        public int InitialChunkSize { get => _client.InitialChunkSize; set => _client.InitialChunkSize = value; }
        public int ChunkSizeSampleInterval { get => _client.ChunkSizeSampleInterval; set => _client.ChunkSizeSampleInterval = value; }

        public bool DidDownloadCommands => _client.DidDownloadCommands;

        public event EventHandler Canceled;
        public event EventHandler Completed;
        public event EventHandler<DeploymentErrorEventArgs> Error;
        public event EventHandler<DeploymentProgressEventArgs> Progress;

        public void Start()
        {
            _client.Ready += Client_Ready;
            _client.DeploymentChecked += Client_DeploymentChecked;
            _client.FatalError += Client_FatalError;
            _client.ConnectionClosed += Client_ConnectionClosed;
            _client.Connect();
        }

        private void Client_Ready(object sender, EventArgs e)
        {
            Progress?.Invoke(this, new DeploymentProgressEventArgs("Checking for commands", null));
            try
            {
                _client.CheckNewCommands(_deploymentId);
            }
            catch (Exception ex)
            {
                Finish(() => Error?.Invoke(this, new DeploymentErrorEventArgs("Error checking commands: " + ex.Message, ex, null)));
            }
        }

        private void Client_DeploymentChecked(object sender, EventArgs e)
        {
            Finish(() => Completed?.Invoke(this, EventArgs.Empty));
        }

        private void Client_FatalError(object sender, FatalErrorEventArgs e)
        {
            Finish(() => Error?.Invoke(this, new DeploymentErrorEventArgs(e.Message, e.Exception, null)));
        }

        private void Client_ConnectionClosed(object sender, EventArgs e)
        {
            Finish(() => Canceled?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Only the first of completion, error or a closed connection is reported.
        /// </summary>
        private void Finish(Action raise)
        {
            lock (_client)
            {
                if (_isDone)
                {
                    return;
                }
                _isDone = true;
            }
            raise();
        }

        public void Dispose()
        {
            _client.Ready -= Client_Ready;
            _client.DeploymentChecked -= Client_DeploymentChecked;
            _client.FatalError -= Client_FatalError;
            _client.ConnectionClosed -= Client_ConnectionClosed;
            _client.Dispose();
        }
    }
}
