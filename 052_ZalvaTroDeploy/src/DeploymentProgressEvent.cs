namespace ZalvaTro.Deploy {
    /// <summary>
    /// Specifies the event that a DeploymentProgressEventArgs collection represents.
    /// </summary>
    public enum DeploymentProgressEvent {

        /// <summary>
        /// Specifies that the deployment connection has closed.
        /// </summary>
        Closed,

        /// <summary>
        /// Specifies that the deployment publisher is attempting to connect to the remote computer.
        /// </summary>
        Connecting,

        /// <summary>
        /// Specifies that the deployment publisher has connected successfully to the remote computer.
        /// </summary>
        Connected,

        /// <summary>
        /// Specifies that the deployment publisher is uploading content.
        /// </summary>
        UploadingContent,

        /// <summary>
        /// Specifies that the deployment publisher is committing content.
        /// </summary>
        CommittingContent,

        /// <summary>
        /// Specifies that the deployment publisher is deploying manifests.
        /// </summary>
        /// <remarks>This corresponds with the re-uploading of corrected manifests.</remarks>
        DeployingManifests,

        /// <summary>
        /// Specifies that the deployment publisher is executing.
        /// </summary>
        Executing,

        /// <summary>
        /// Specifies that the deployment publisher has changed state
        /// </summary>
        StateChanged,

        /// <summary>
        /// Specifies that the deployment publisher is downloading content manifests.
        /// </summary>
        DownloadingContentManifests
    }
}
