using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Amazon.Runtime;
using Amazon.Runtime.Internal;
using System.Linq;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    /// <summary>
    /// Uploads one file as an S3 multipart upload. Parts run concurrently up to a limit, progress
    /// is summed across parts, and the S3 client is replaced once when a part reports ExpiredToken.
    /// </summary>
    public class AwsS3MultipartUploader
    {
        private const int MaxNumberOfParts = 10000;

        // 5MB - the minimum part size used when uploading a file
        private static readonly long MinPartSize = 5 * (long)Math.Pow(2, 20);

        public EventHandler<UploadProgressArgs> Progress;

        // The total number of bytes transferred.
        // This is read from and written to by multiple threads.
        // Ref usage to avoid race conditions.
        private long _totalTransferredBytes = 0;

        // The list of response objects that describe the uploaded parts. These
        // objects are needed to complete the multipart upload.
        private List<UploadPartResponse> _uploadResponses = new List<UploadPartResponse>();

        // The parts to upload as part of the multipart API
        private Queue<UploadPartRequestContainer> _partsToUpload = new Queue<UploadPartRequestContainer>();


        /// <summary>
        /// When newClientRetreiver is null, credentials are never refreshed and an ExpiredToken
        /// error fails the part. When useGivenPartSize is false, the part size comes from
        /// contentLength.
        /// </summary>
        public AwsS3MultipartUploader(IAmazonS3 s3Client, TransferUtilityConfig config, string uploadId, TransferUtilityUploadRequest fileTransporterRequest, long contentLength, Func<Task<IAmazonS3>> newClientRetreiver, bool useGivenPartSize = false)
        {
            Config = config ?? throw new ArgumentNullException("config");
            FileTransporterRequest = fileTransporterRequest ?? throw new ArgumentNullException("fileTransporterRequest");
            S3Client = s3Client ?? throw new ArgumentNullException("s3Client");

            ContentLength = contentLength;
            UploadId = uploadId;
            if (useGivenPartSize)
            {
                PartSize = fileTransporterRequest.PartSize;
            }
            else
            {
                PartSize = CalculatePartSize(ContentLength);
            }

            // Parts are read from FilePath, so a request without a file path is rejected.
            if (string.IsNullOrWhiteSpace(FileTransporterRequest.FilePath))
            {
                throw new ArgumentException("fileTransporterRequest");
            }
            S3ClientRetriever = newClientRetreiver;
        }

        public async Task ExecuteCommandAsync(CancellationToken cancelToken)
        {
            // A failure other than cancellation cancels this linked token, so anything still
            // observing it stops. The caller's token is left untouched.
            using (CancellationTokenSource internalCts = CancellationTokenSource.CreateLinkedTokenSource(cancelToken))
            {
                try
                {
                    await ExecuteAsync(internalCts.Token).ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (Exception ex)
                {
                    if (!(ex is OperationCanceledException))
                    {
                        internalCts.Cancel();
                    }

                    throw;
                }
            }
        }

        private void OnRaiseProgressEvent(UploadProgressArgs args)
        {
            if (Progress != null)
            {
                Progress(this, args);
            }
        }

        // Calculate the PartSize based on the ContentLength.
        // As per the S3 documentation the minimum part size is 5 MB's - S3 doesn't impose any minimum size on individual file.
        private static long CalculatePartSize(long fileSize)
        {
            // The size is chosen so the file fits in at most MaxNumberOfParts parts, but never
            // below 5 MB. For example, 100 GiB (107,374,182,400 bytes) / 10000 rounds up to
            // 10,737,419 bytes. A 20 MB file would give 2,098 bytes, so it is raised to 5,242,880,
            // which means 4 parts.
            double dPartSize = Math.Ceiling((double)fileSize / (double)MaxNumberOfParts);

            if (dPartSize < MinPartSize)
            {
                dPartSize = MinPartSize;
            }

            return (long)dPartSize;
        }

        // The concurrentServices value is used to capture how many worker threads
        // to spawn.
        private int CalculateConcurrentServiceRequests()
        {
            int concurrentServices = Config.ConcurrentServiceRequests;
            // There is no point starting more workers than there are parts.
            if (TotalNumberOfParts < concurrentServices)
            {
                concurrentServices = TotalNumberOfParts;
            }

            return concurrentServices;
        }

        private CompleteMultipartUploadRequest ConstructCompleteMultipartUploadRequest()
        {
            CompleteMultipartUploadRequest compRequest = new CompleteMultipartUploadRequest
            {
                BucketName = FileTransporterRequest.BucketName,
                Key = FileTransporterRequest.Key,
                UploadId = UploadId
            };

            // Completion needs the ETag of every uploaded part. They come from the responses
            // collected after all parts finish.
            compRequest.AddPartETags(_uploadResponses);

            return compRequest;
        }

        private UploadPartRequestContainer ConstructUploadPartRequest(int partNumber, long filePosition)
        {
            UploadPartRequest uploadPartRequest = new UploadPartRequest
            {
                BucketName = FileTransporterRequest.BucketName,
                Key = FileTransporterRequest.Key,
                UploadId = UploadId,
                PartNumber = partNumber,
                PartSize = PartSize,
                FilePosition = filePosition,
                FilePath = FileTransporterRequest.FilePath // never tested with stream
            };

            // The >= test makes a full-size final part the last one when the length is an exact
            // multiple. The last part is flagged and its size cleared, so its length is not fixed
            // at PartSize. For example, 12,582,912 bytes with 5,242,880-byte parts gives parts at
            // 0, 5,242,880 and 10,485,760, and the third is the last.
            if (filePosition + PartSize >= ContentLength)
            {
                uploadPartRequest.IsLastPart = true;
                uploadPartRequest.PartSize = 0;
            }

            return new UploadPartRequestContainer(uploadPartRequest, UploadPartProgressEventCallback);
        }

        private InitiateMultipartUploadRequest ConstructInitiateMultipartUploadRequest()
        {
            InitiateMultipartUploadRequest request = new InitiateMultipartUploadRequest
            {
                BucketName = FileTransporterRequest.BucketName,
                Key = FileTransporterRequest.Key
            };

            // add any existing metadata into the multi part upload request
            if (FileTransporterRequest.Metadata != null && FileTransporterRequest.Metadata.Count > 0)
            {
                foreach (string metadataKey in FileTransporterRequest.Metadata.Keys)
                {
                    request.Metadata[metadataKey] = FileTransporterRequest.Metadata[metadataKey];
                }
            }

            // add any pre-existing headers into the multi part upload request
            if (FileTransporterRequest.Headers != null && FileTransporterRequest.Headers.Count > 0)
            {
                foreach (string headerKeys in FileTransporterRequest.Headers.Keys)
                {
                    request.Headers[headerKeys] = FileTransporterRequest.Headers[headerKeys];
                }
            }

            return request;
        }

        private void UploadPartProgressEventCallback(object sender, MultipartUploadProgressArgs e)
        {
            // Update the TransferredBytes 
            long totalTransferredBytes = Interlocked.Add(ref _totalTransferredBytes, e.IncrementTransferred - e.CompensationForRetry);
            UploadProgressArgs eventArgs = new UploadProgressArgs(e.IncrementTransferred, totalTransferredBytes, ContentLength);
            Logging.Logger.Debug($"partNumber={ e.PartNumber }, totalTransferred={totalTransferredBytes}, transferredBytes={e.TransferredBytes}, incrementTransferred={e.IncrementTransferred}, compForRetry={ e.CompensationForRetry}");
            OnRaiseProgressEvent(eventArgs);
        }

        // Waits for all the parts to finish uploading, rethrowing the first exception
        // or cancellation that occurs.
        private static async Task<List<T>> WhenAllOrFirstExceptionAsync<T>(List<Task<T>> pendingTasks, CancellationToken cancellationToken)
        {
            int processed = 0;
            int total = pendingTasks.Count;
            List<T> responses = new List<T>();

            while (processed < total)
            {
                cancellationToken.ThrowIfCancellationRequested();

                Task<T> completedTask = await Task.WhenAny(pendingTasks).ConfigureAwait(false);

                // Awaiting a faulted or cancelled task rethrows its exception and ends the wait at
                // the first failure, so every part either yields a response or stops the upload.
                T result = await completedTask.ConfigureAwait(false);
                responses.Add(result);

                pendingTasks.Remove(completedTask);
                processed++;
            }

            return responses;
        }

        // If necessary creates the multipart upload request async, then calculates the size of the parts to upload
        // Finally it creates a set of concurrent services spawning across numerous threads, reading the parts in succession
        private async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // Construct the multi-part upload request and initiate the upload 
            if (string.IsNullOrWhiteSpace(UploadId))
            {
                // construct the initiate multipart upload request, which contains
                // information about the final object version after the multipart
                // upload is complete - the bucket name, the key name, and standard
                // headers possibly including storage class, redirect information,
                // and encryption. 
                InitiateMultipartUploadRequest initRequest = ConstructInitiateMultipartUploadRequest();
                InitiateMultipartUploadResponse initResponse = await S3Client
                        .InitiateMultipartUploadAsync(initRequest, cancellationToken)
                        .ConfigureAwait(continueOnCapturedContext: false);
                UploadId = initResponse.UploadId;
            }

            Logging.Logger.DebugFormat("Initiated upload: {0}", UploadId);

            List<Task<UploadPartResponse>> pendingUploadPartTasks = new List<Task<UploadPartResponse>>();

            // Throttler used to control the async service calls.
            SemaphoreSlim localThrottler = null;

            // Use semaphore to protect from clientRetreiver being run in parallel.
            SemaphoreSlim s3ClientRetrieverSemaphore = null;

            // Use cancellation token to protect from race condition when a task started before global token is cancelled 
            // and the global token is changed afterwards. Cancelling the local token will cancel this task even whent the global token changes. 
            CancellationTokenSource internalCts = null;

            try
            {
                // Execute all the parts
                Logging.Logger.Debug("Queue up the UploadPartRequests to be executed");
                // This simply pushes the UploadPartRequests to a queue

                long bytePosition = 0;
                int number = 1;

                // A zero-length file queues no parts.
                while (bytePosition < ContentLength)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    UploadPartRequestContainer container = ConstructUploadPartRequest
                        (
                            number,
                            bytePosition
                        );
                    _partsToUpload.Enqueue(container);
                    bytePosition += PartSize;
                    ++number;
                }

                // This count must be set before CalculateConcurrentServiceRequests, which caps the
                // worker count with it.
                TotalNumberOfParts = _partsToUpload.Count;
                Logging.Logger.DebugFormat("Scheduling the {0} UploadPartRequests in the queue", TotalNumberOfParts);

                // Setup the throttler
                internalCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                int concurrentServices = CalculateConcurrentServiceRequests();
                localThrottler = new SemaphoreSlim(concurrentServices);
                s3ClientRetrieverSemaphore = new SemaphoreSlim(1, 1);

                // Read the async upload parts off the queue and upload them
                foreach (UploadPartRequestContainer container in _partsToUpload)
                {
                    UploadPartRequest uploadRequest = container.UploadRequest;

                    // A slot is taken before each part starts and released in UploadPartAsync.
                    // This keeps at most concurrentServices parts in flight.
                    await localThrottler.WaitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                    cancellationToken.ThrowIfCancellationRequested();

                    // Once any part has failed and cancelled internalCts, no further parts are
                    // started. The failure surfaces from the wait below.
                    if (internalCts.IsCancellationRequested)
                    {
                        break;
                    }

                    Task<UploadPartResponse> uploadTask = UploadPartAsync(uploadRequest, internalCts, localThrottler, s3ClientRetrieverSemaphore);
                    Logging.Logger.DebugFormat("Ran UploadPartAsync on partNumber={0}", uploadRequest.PartNumber);

                    pendingUploadPartTasks.Add(uploadTask);
                }

                Logging.Logger.DebugFormat("Waiting for upload part requests to complete. ({0})", UploadId);

                List<UploadPartResponse> responses = await WhenAllOrFirstExceptionAsync(pendingUploadPartTasks, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                _uploadResponses = responses;

                // Setup to complete the upload
                Logging.Logger.DebugFormat("Beginning completing multipart. ({0})", UploadId);
                CompleteMultipartUploadRequest compRequest = ConstructCompleteMultipartUploadRequest();
                await
                    S3Client.CompleteMultipartUploadAsync(compRequest, cancellationToken)
                        .ConfigureAwait(continueOnCapturedContext: false);

                Logging.Logger.DebugFormat("Done completing multipart. ({0})", UploadId);
            }
            catch (Exception ex)
            {
                if (!(ex is OperationCanceledException))
                {
                    Logging.Logger.Error("Unexpected exception while uploading.", ex);
                }

                // Aborting the multipart upload releases the parts already stored under this
                // UploadId.
                Cleanup(UploadId, pendingUploadPartTasks);
                throw;
            }
            finally
            {
                if (internalCts != null)
                {
                    internalCts.Dispose();
                }

                if (localThrottler != null)
                {
                    localThrottler.Dispose();
                }

                if (s3ClientRetrieverSemaphore != null)
                {
                    s3ClientRetrieverSemaphore.Dispose();
                }

                // Unsubscribes the per-part progress handlers on every exit path.
                foreach (UploadPartRequestContainer container in _partsToUpload)
                {
                    container.Clear();
                }
            }
        }

        // Uploads part and handles Retry attempt if this fails with ExpiredToke exception.
        private async Task<UploadPartResponse> UploadPartAsync(UploadPartRequest uploadRequest, CancellationTokenSource internalCts, SemaphoreSlim asyncThrottler, SemaphoreSlim s3ClientRetrieverSemaphore)
        {
            // The reference is cached so CheckS3Client can tell whether another part has already
            // replaced the client.
            var s3ClientLocal = S3Client;  // ok to cache for all calls, if we get a new one it will not be used for this instance.

            try
            {
                return await s3ClientLocal.UploadPartAsync(uploadRequest, internalCts.Token).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (AmazonS3Exception e)
            {
                // Only an ExpiredToken error is retried, and only once, with a new client. Any
                // other failure cancels internalCts so the remaining parts stop.
                if (S3ClientRetriever != null && e.ErrorCode == "ExpiredToken")
                {
                    Logging.Logger.DebugFormat("Retrying request with new credentials. PartNumber={0}", uploadRequest.PartNumber);
                    // The semaphore serializes refreshes, so parts failing together fetch
                    // credentials once rather than once each.
                    await s3ClientRetrieverSemaphore.WaitAsync();
                    try
                    {
                        await CheckS3Client(uploadRequest, s3ClientLocal);
                    }
                    finally
                    {
                        s3ClientRetrieverSemaphore.Release();
                    }

                    try
                    {
                        // The retry uses S3Client, which is the current shared client, not the
                        // cached one.
                        return await S3Client.UploadPartAsync(uploadRequest, internalCts.Token).ConfigureAwait(continueOnCapturedContext: false);
                    }
                    catch (Exception)
                    {
                        internalCts.Cancel();
                        throw;
                    }
                }


                internalCts.Cancel();
                throw;
            }
            catch (Exception ex)
            {
                if (!(ex is OperationCanceledException))
                {
                    internalCts.Cancel();
                }

                throw;

            }
            finally
            {
                // Releases the slot taken in ExecuteAsync, whatever the outcome.
                asyncThrottler.Release();
            }
        }

        // Check the client has changed before replacing it with the new one.
        // At worst it 'll leave an additional client around to be garbage collected.
        private async Task CheckS3Client(UploadPartRequest uploadRequest, IAmazonS3 s3ClientLocal)
        {
            // The client is replaced only if it is still the one this part failed with. Otherwise
            // another part has already refreshed it.
            if (s3ClientLocal == S3Client)
            {
                Logging.Logger.DebugFormat("Obtaining new credentials. PartNumber={0}", uploadRequest.PartNumber);
                try
                {
                    S3Client = await S3ClientRetriever();
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("Unexpected error retrieving new S3 client.", ex);
                    throw;
                }
            }
        }

        private void Cleanup(string uploadId, List<Task<UploadPartResponse>> tasks)
        {
            try
            {
                Task[] allTasks = tasks.ToArray();
                // WaitAll returns false on timeout rather than throwing. It throws when any part
                // faulted or was cancelled, which is the usual case on this path.
                Task.WaitAll(allTasks, 5000);
            }
            catch (Exception ex)
            {
                Logging.Logger.WarnFormat("A timeout occured while waiting for all upload part request to complete as part of aborting the multipart upload : {0}", ex.Message);
            }

            AbortMultipartUpload(uploadId);
        }

        private void AbortMultipartUpload(string uploadId)
        {
            try
            {
                var abortRequest = new AbortMultipartUploadRequest
                {
                    BucketName = FileTransporterRequest.BucketName,
                    Key = FileTransporterRequest.Key,
                    UploadId = uploadId
                };

                Logging.Logger.DebugFormat("Attempting to abort multipart for key {0}", FileTransporterRequest.Key);
                // This uses the current client, which may hold refreshed credentials.
                S3Client.AbortMultipartUploadAsync(abortRequest).Wait();
            }
            catch (Exception ex)
            {
                Logging.Logger.WarnFormat("Error attempting to abort multipart for key {0}: {1}", FileTransporterRequest.Key, ex.Message);
            }
        }

        private Func<Task<IAmazonS3>> S3ClientRetriever { get; }
        private long PartSize { get; }
        private TransferUtilityConfig Config { get; }
        private TransferUtilityUploadRequest FileTransporterRequest { get; }
        private long ContentLength { get; }
        private string UploadId { get; set; }
        private int TotalNumberOfParts { get; set; }
        private IAmazonS3 S3Client { get; set; }

        private class UploadPartRequestContainer
        {
            public UploadPartRequestContainer(UploadPartRequest uploadPartRequest, EventHandler<MultipartUploadProgressArgs> callback)
            {
                Callback = callback ?? throw new ArgumentNullException("callback");
                UploadRequest = uploadPartRequest ?? throw new ArgumentNullException("uploadPartRequest");
                ((IAmazonWebServiceRequest)uploadPartRequest).StreamUploadProgressCallback += OnTransferProgress;
            }

            private StreamTransferProgressArgs _lastProgressArgs = null;

            public void OnTransferProgress(object sender, StreamTransferProgressArgs e)
            {

                long compensationForRetry = 0;
                long increment = e.IncrementTransferred;
                // If TransferredBytes did not grow, the request was retried from the start. The
                // bytes counted before become the compensation. For example, with 3,000,000
                // counted before and a new event of 8,192, the net change is 8,192 - 3,000,000.
                if (_lastProgressArgs != null)
                {
                    if (_lastProgressArgs.TransferredBytes >= e.TransferredBytes)
                    {
                        compensationForRetry = _lastProgressArgs.TransferredBytes;
                        Logging.Logger.DebugFormat("Request was retried. compensationForRetry = {0} partNumber={1}", compensationForRetry, UploadRequest.PartNumber);
                    }
                    else
                    {
                        // The increment reported is not always accurate, sometimes it's bigger than the actual number of bytes that were
                        // uploaded so far, so we have to adjust based on transferredBytes.
                        increment = e.TransferredBytes - _lastProgressArgs.TransferredBytes;
                        if (increment > e.IncrementTransferred)
                        {
                            Logging.Logger.DebugFormat("Increment was not correct - adjusting using transferredBytes. partNumber={0}", UploadRequest.PartNumber);
                        }
                    }
                }
                _lastProgressArgs = e;

                MultipartUploadProgressArgs eventArgs = new MultipartUploadProgressArgs(
                    increment,
                    e.TransferredBytes,
                    e.TotalBytes,
                    compensationForRetry,
                    UploadRequest.PartNumber);

                Callback(this, eventArgs);
            }

            public void Clear()
            {
                UploadPartRequest uploadRequest = UploadRequest;
                ((IAmazonWebServiceRequest)uploadRequest).StreamUploadProgressCallback -= OnTransferProgress;
            }

            public UploadPartRequest UploadRequest { get; }

            private EventHandler<MultipartUploadProgressArgs> Callback { get; }

        }

        private class MultipartUploadProgressArgs : EventArgs
        {
            public MultipartUploadProgressArgs(long incrementTransferred, long transferred, long total, long compensationForRetry, int partNumber)
            {
                CompensationForRetry = compensationForRetry;
                IncrementTransferred = incrementTransferred;
                TransferredBytes = transferred;
                TotalBytes = total;
                PartNumber = partNumber;
            }

            public long CompensationForRetry { get; }

            public int PercentDone
            {
                get
                {
                    // For example, 2,621,440 of 5,242,880 bytes gives 50.
                    return (int)(TransferredBytes * 100 / TotalBytes);
                }
            }

            public long IncrementTransferred { get; }

            public long TransferredBytes { get; }

            public long TotalBytes { get; }

            public int PartNumber { get; }
        }
    }
}
