/*
 * Runs the S3 multipart upload of a single local file with temporary session credentials. Execute
 * builds an S3 client from the supplied keys and hands the file to AwsS3MultipartUploader. It also
 * gives that uploader a callback that fetches new keys through the injected retriever. Byte-level
 * progress events are converted to whole percentages for the caller's IProgress.
 */
using Amazon.S3;
using Amazon.S3.Transfer;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class AwsS3Uploader
    {
        /// <summary>
        /// The one token given here governs both the upload and every credential refresh made
        /// during it.
        /// </summary>
        public AwsS3Uploader(IProgress<int> onProgressChanged, string keysEndpoint, CancellationToken cancelToken, Func<string, CancellationToken, Task<IKeysResponse>> awsKeysRetriever)
        {
            KeysEndpoint = keysEndpoint ?? throw new ArgumentNullException("keysEndpoint");
            CancelToken = cancelToken;
            OnProgressChanged = onProgressChanged ?? throw new ArgumentNullException("onProgressChanged");
            AwsKeysRetriever = awsKeysRetriever ?? throw new ArgumentNullException("awsKeysRetriever");
        }

        public async Task Execute(AwsS3UploadRequest uploadRequest)
        {
            Stopwatch stopWatch = null;

            // Timing happens only with debug logging on, so no stopwatch is created otherwise.
            if (Logging.Logger.IsDebugEnabled)
            {
                stopWatch = new Stopwatch();
                stopWatch.Start();
            }

            await UploadUsingLowLevelAsync(uploadRequest);

            if (Logging.Logger.IsDebugEnabled)
            {
                stopWatch.Stop();
                // Get the elapsed time as a TimeSpan value.
                TimeSpan ts = stopWatch.Elapsed;

                // Format and display the TimeSpan value.
                string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
                Logging.Logger.DebugFormat("Upload of {0} completed in {1}", uploadRequest.ObjectFileName, elapsedTime);
            }
        }

        private async Task UploadUsingLowLevelAsync(AwsS3UploadRequest uploadRequest)
        {
            long fileSize = uploadRequest.FileSize;
            IAmazonS3 client = S3ClientFromKeysResponse(uploadRequest.Keys);

            // The key joins KeyPath and ObjectFileName with '/', e.g. "folder/app.zip".
            var transferNullFilePath = new TransferUtilityUploadRequest
            {
                BucketName = uploadRequest.Keys.Bucket,
                FilePath = uploadRequest.FilePath,
                Key = uploadRequest.KeyPath + '/' + uploadRequest.ObjectFileName
            };

            // A non-empty UploadId from the server makes the multipart uploader skip its own
            // initiate request. The retriever is invoked when a part fails with an expired token.
            var multipartUpload = new AwsS3MultipartUploader(client, new TransferUtilityConfig(), uploadRequest.UploadId, transferNullFilePath, fileSize, CreateS3ClientWithTempCredentialsAsync);

            multipartUpload.Progress += FileTransferUtilityRequest_UploadProgressEvent;
            
            await multipartUpload.ExecuteCommandAsync(CancelToken);

        }

        private void FileTransferUtilityRequest_UploadProgressEvent(object sender, UploadProgressArgs e)
        {
            LogProgress(e.TransferredBytes, e.TotalBytes);
        }

        private void LogProgress(long transferred, long total)
        {
            if (OnProgressChanged != null)
            {
                // Computed in doubles to avoid integer truncation before scaling. For example,
                // 2,500,000 of 10,000,000 bytes reports 25.
                int percent = (int)(((double)transferred / (double)total) * 100);
                OnProgressChanged.Report(percent);
            }

        }

        private async Task<IAmazonS3> CreateS3ClientWithTempCredentialsAsync()
        {
            // Reuses the stored endpoint and token, so a refresh after cancellation throws instead
            // of returning keys.
            var keysResponse = await AwsKeysRetriever(KeysEndpoint, CancelToken);
            return S3ClientFromKeysResponse(keysResponse);
        }

        private static IAmazonS3 S3ClientFromKeysResponse(IKeysResponse keysResponse)
        {
            // The region comes from the keys response, so the bucket's region is decided by the
            // service, not by local configuration.
            return new AmazonS3Client(new Amazon.Runtime.SessionAWSCredentials(
                keysResponse.AccessKeyId,
                keysResponse.SecretAccessKey,
                keysResponse.SessionToken),
                Amazon.RegionEndpoint.GetBySystemName(keysResponse.Region));
        }

        private CancellationToken CancelToken { get; }

        private string KeysEndpoint { get; }

        private Func<string, CancellationToken, Task<IKeysResponse>> AwsKeysRetriever { get; }

        private IProgress<int> OnProgressChanged { get; }

    }


}
