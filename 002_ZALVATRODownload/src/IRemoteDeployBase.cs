/*
 * Declares a disposable remote deployment connection. It has connect and disconnect calls, open,
 * close, ready and fatal error events, and a State. It also has existence checks, download events
 * for content files, and transfer tuning: timeout, socket teardown on timeout, preferred chunk
 * duration, initial chunk size and sample interval. The tuning settings have the same names as
 * those on ILayerFactory.
 */
using System;
using ContentManager.DataModel;

namespace ZalvaTro.Download
{
    public interface IRemoteDeployBase : IDisposable
    {
        bool AttributesExists(string deploymentId);
        void Connect();
        event EventHandler ConnectionClosed;
        event EventHandler ConnectionOpened;
        SftpConnectionProperties ConnectionProperties { get; set; }
        event EventHandler<RemoteDeployFileTransferEventArgs> ContentFileDownloadComplete;
        event EventHandler<RemoteDeployFileTransferEventArgs> ContentFileDownloadProgress;
        bool ContentFileExists(string fileName);
        bool DeploymentExists(string deploymentId);
        void Disconnect();
        event EventHandler<FatalErrorEventArgs> FatalError;
        bool IsDisposed { get; }
        event EventHandler Ready;
        RemoteDeployState State { get; }
    
        TimeSpan Timeout { get; set; }
        bool DestroySocketsOnTimeout { get; set; }
        TimeSpan PreferredChunkTransferDuration { get; set; }
        int InitialChunkSize { get; set; }
        int ChunkSizeSampleInterval { get; set; }
    }
}
