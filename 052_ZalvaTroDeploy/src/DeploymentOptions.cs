/*
 * Holds the settings for a deployment or export run: restart and playback behaviour, transfer
 * timeout and chunk sizing, and cloud credentials and locations. For app exports it also carries
 * the manifest, the export and package paths, the channel exporter and the callbacks that
 * DeploymentExporter checks and uses.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using static ContentManager.DataModel.DeploymentData;
using ZalvaTro.Base;
using ZalvaTro.Contracts;

namespace ZalvaTro.Deploy
{
    public class DeploymentOptions
    {
        private ContentManifestOptions _manifestOptions = new ContentManifestOptions();

        /// <summary>
        /// Defaults to an immediate restart, immediate playback, a 60 second timeout and a 1.5
        /// second preferred chunk duration; 128 KB is 131072 bytes.
        /// </summary>
        public DeploymentOptions()
        {
            InterruptionBehavior = RestartBehavior.Immediate;
            PlayContentImmediately = true;
            Timeout = TimeSpan.FromSeconds(60);
            PreferredChunkTransferDuration = TimeSpan.FromSeconds(1.5);
            InitialChunkSize = 128 * 1024; // Initial chunk size is 128KB.
            ChunkSampleInterval = 15; // Change size after every 15 chunks send successfully.
        }

        public RestartBehavior InterruptionBehavior { get; set; }

        public bool PlayContentImmediately { get; set; }

        public DateTime PlayContentWhen { get; set; }

        public TimeSpan Timeout { get; set; }

        public TimeSpan PreferredChunkTransferDuration { get; set; }

        public int InitialChunkSize { get; set; }

        public int ChunkSampleInterval { get; set; }

        public ContentManifestOptions ManifestOptions
        {
            get => _manifestOptions;
            // Never null: assigning null stores a fresh default ContentManifestOptions.
            set => _manifestOptions = value ?? new ContentManifestOptions();
        }

        public string WebPlayerClientUrl { get; set; }

        public Guid ZalvatroCompanyId { get; set; }

        public string ZalvatroCloudBaseUrl { get; set; }

        public IDictionary<string, WebSign> WebSigns { get; set; }

        public IAccessTokenContainer AccessTokenContainer { get; set; }

        public SignAppManifest AppManifest { get; set; }

        public string CloudFolderId { get; set; }

        /// <summary>
        /// When set, DeploymentExporter replaces that cloud library object instead of uploading a
        /// new one.
        /// </summary>
        public string CloudLibraryReplaceId { get; set; }

        public string ExportFilePath { get; set; }

        public string CloudAppFilePath { get; set; }

        public string CloudAppJsonSchema { get; set; }

        public string CloudAppJson { get; set; }

        public string CloudAppThumbnailPath { get; set; }

        public Action CloudAppCallback { get; set; }

        public Action CloudAppErrorCallback { get; set; }

        public IChannelExporter ChannelExporter { get; set; }
        
        /// <summary>
        /// Returns an image's width and height; DeploymentExporter calls it for icons that have no
        /// stored size.
        /// </summary>
        public Func<string, Tuple<double, double>> GetImageDimensions { get; set; }
    }
}
