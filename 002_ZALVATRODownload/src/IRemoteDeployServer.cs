/*
 * Adds the server-side operations to IRemoteDeployBase: uploading attributes, commands, content
 * files, streams and deployments, committing uploads, and downloading attributes only. It also
 * lists pending deployments and raises play log events. Several operations have an event named
 * after them in the past tense, such as UploadAttributes and AttributesUploaded. The content
 * manifest and a free-form user state object are settable properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ContentManager.DataModel;

namespace ZalvaTro.Download
{
    public interface IRemoteDeployServer : IRemoteDeployBase
    {
        event EventHandler AttributesUploaded;
        void CommitUploadedCommands(string deploymentId, string commandFileName);
        void CommitUploadedContent();
        event EventHandler CommandsUploaded;
        event EventHandler CommandUploadCommitted;
        event EventHandler<RemoteDeployFileTransferEventArgs> ContentFileUploadComplete;
        event EventHandler<RemoteDeployFileTransferEventArgs> ContentFileUploadProgress;
        ContentManifest ContentManifest { get; set; }
        event EventHandler ContentUploadCommitted;
        event EventHandler<DeploymentAttributesEventArgs> DeploymentAttributesOnlyDownloaded;
        event EventHandler DeploymentUploaded;
        void DownloadAttributesOnly(string deploymentId);
        /// <summary>
        /// Returns the pending deployments as a list of strings.
        /// </summary>
        List<string> PendingDeployments();
        event EventHandler<RemoteDeployServer.PlayLogEventArgs> PlayLogsDownloaded;
        void UploadAttributes(DeploymentAttributes attributes, string deploymentId);
        void UploadCommands(string commandPath, Machine machine);
        void UploadContentFile(ContentManifestEntry entry);
        void UploadDeployment(SftpDeploymentData sftpDeployData, string deploymentId);
        void UploadStream(string remotePath, Stream inputStream);
        object UserState { get; set; }
    }
}
