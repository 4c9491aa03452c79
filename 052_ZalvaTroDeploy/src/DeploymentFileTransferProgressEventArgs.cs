using System;
using ContentManager.DataModel;
using ZalvaTro.Download;

namespace ZalvaTro.Deploy
{
    /// <summary>
    /// Report progress of file transfers during deployment.
    /// </summary>
    public class DeploymentFileTransferProgressEventArgs : EventArgs
    {
        /// <summary>
        /// FileName is set only when UserState is a string.
        /// </summary>
        public DeploymentFileTransferProgressEventArgs(DynamicUrlDownloaderProgressEventArgs e, bool isDownload = true)
            : base()
        {
            this.Current = e.Current;
            this.Total = e.Total;
            if (e.UserState is string) this.FileName = (string)e.UserState;
            this.Downloading = isDownload;
        }

        /// <summary>
        /// Granular progress indicator for uploads.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="totalFiles"></param>
        /// <param name="currentFile"></param>
        /// <param name="isDownload"></param>
        public DeploymentFileTransferProgressEventArgs(ContentManifestEntry entry, int totalFiles, int currentFile, bool isDownload, bool isComplete)
        {
            // Without completion, Total and Current stay -1, so PercentComplete is 0.
            if (isComplete)
            {
                // Set current and total to 1 so that the IsComplete property is true.
                this.Total = 1;
                this.Current = 1;
            }

            this.TotalFilesCount = totalFiles;
            this.CurrentFile = currentFile;
            FileName = entry.FileName;
            this.Downloading = isDownload;
        }

        /// <summary>
        /// Transfer progress events need to expose chunk info.
        /// </summary>
        /// <param name="e">The <see cref="RemoteDeployFileTransferEventArgs"/> object.</param>
        /// <param name="totalFiles">Total number of files to be transferred.</param>
        /// <param name="currentFile">Number of files transferred so far.</param>
        /// <param name="downloading">Is the menitoned file being downloaded.</param>
        public DeploymentFileTransferProgressEventArgs(RemoteDeployFileTransferEventArgs e, int totalFiles, int currentFile, bool downloading = false)
        {
            this.TotalFilesCount = totalFiles;
            this.CurrentFile = currentFile;
            Total = e.Total;
            Current = e.Current;
            FileName = e.Entry.FileName;
            this.Downloading = downloading;
        }

        public readonly string FileName;

        public readonly bool Downloading;

        /// <summary>
        /// True only at exactly 100 percent, e.g. Current 500 of Total 500.
        /// </summary>
        public bool IsComplete => PercentComplete == 100;

        public int PercentComplete
        {
            get
            {
                // Integer math truncates: 999 of 1000 gives 99. Zero or the -1 default Total gives
                // 0.
                if (Total > 0)
                    return (int)((100 * Current) / Total);
                
                return 0;
            }
        }

        /// <summary>
        /// Gets the total bytes to be transferred.
        /// </summary>
        public readonly long Total = -1;

        /// <summary>
        /// Gets the bytes transferred so far.
        /// </summary>
        public readonly long Current = -1;

        public readonly int TotalFilesCount = -1;

        public readonly int CurrentFile = -1;
    }
}
