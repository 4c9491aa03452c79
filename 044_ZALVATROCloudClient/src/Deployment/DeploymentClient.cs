/*
 * Uploads a deployment in two stages. It first posts the deployment name, URL and parent folder to
 * the company's channel upload endpoint and reads back a response whose Url is the upload target.
 * It then writes the caller's stream as the single entry "Deployment.xml" in a temporary zip file
 * and PUTs that zip to the returned URL. It also lists the company's channel folders. The company
 * id given at construction fills both endpoint templates.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using ZalvaTro.Base;
using ZALVATRO.UtilWebApiClient;
using static Logging;

namespace ZALVATRO.CloudClient.Deployment
{
    public class DeploymentClient : CloudClientBase, IDeploymentClient, IFetchFoldersClient
    {
        #region Fields and Constants

        /// <summary>
        /// {0} is replaced by CompanyId in Guid's default hyphenated form, e.g.
        /// "channels/v1/companies/3f2504e0-4f89-11d3-9a0c-0305e82c3301/channels/upload".
        /// </summary>
        private const string DeploymentEndpointTemplate = "channels/v1/companies/{0}/channels/upload";
        private const string FoldersEndpointTemplate = "channels/v1/companies/{0}/folders";

        #endregion

        #region Constructors

        public DeploymentClient(
            string baseUrlString,
            int? port,
            IAccessTokenContainer accessTokenContainer,
            Guid companyId,
            IHttpClientFactory httpClientFactory
        )
            : base(baseUrlString, accessTokenContainer, port, httpClientFactory)
        {
            CompanyId = companyId;
        }

        #endregion

        public async Task UploadDeployment(
            UploadDeploymentRequest uploadRequest,
            string defaultWebSignUrl,
            CancellationToken cancelToken
        )
        {
            // An already cancelled token makes the call return normally with nothing sent, so the
            // caller cannot tell it apart from a completed upload.
            if (cancelToken.IsCancellationRequested)
            {
                return;
            }

            string endpoint = DeploymentEndpoint;
            var request = new DeploymentRequest
            {
                Name = uploadRequest.DeploymentName,
                DeploymentUrl = defaultWebSignUrl,
                ParentFolderId = uploadRequest.ParentFolderId
            };
            Logging.Logger.Debug(
                $"{nameof(UploadDeployment)}: baseUrlString={BaseUrlString}, endpoint={endpoint}"
            );
            // Step one: register the deployment metadata. The response's Url is needed before any
            // file data can be sent.
            var cloudResponse = await PostObjectAsync<DeploymentRequest, DeploymentResponse>(
                endpoint,
                request,
                cancelToken
            );

            // Step two needs the returned Url to be set. The stream is read from its current
            // position, so callers should rewind it first.
            await PutDeploymentFile(cloudResponse.Url!, uploadRequest.UploadStream, cancelToken);
        }

        public async Task<System.Collections.Generic.IEnumerable<FolderDataResponse>?> GetFolders(CancellationToken cancelToken)
        {
            if (cancelToken.IsCancellationRequested)
            {
                // Cancellation before the call gives null rather than an empty list or an
                // exception.
                return null;
            }

            string endpoint = FoldersEndpoint;

            // Folders are returned unchanged; IsRoot is not derived here.
            return await GetObjectJsonAsync<System.Collections.Generic.IEnumerable<FolderDataResponse>>(endpoint, null, cancelToken);
        }

        #region Internal Properties

        private Guid CompanyId { get; }

        private string DeploymentEndpoint
        {
            get
            {
                return string.Format(DeploymentEndpointTemplate, CompanyId);
            }
        }

        private string FoldersEndpoint
        {
            get
            {
                return string.Format(FoldersEndpointTemplate, CompanyId);
            }
        }

        #endregion

        private async Task PutDeploymentFile(string url, Stream uploadStream, CancellationToken cancelToken)
        {
            // Save the upload stream to a temporary file
            var tempFileID = Guid.NewGuid();
            // A fresh Guid name per call keeps concurrent uploads from writing to the same
            // temporary file.
            string tempFilePath = Path.Combine(Path.GetTempPath(), tempFileID + ".zip");
            using (FileStream tempFileStream = File.Create(tempFilePath))
            {
                // The archive and the file stream are disposed before the file is reopened.
                // Disposing the archive is what writes the zip's central directory, so reading the
                // file earlier would give an incomplete zip.
                using (var archive = new ZipArchive(tempFileStream, ZipArchiveMode.Create))
                {
                    using (Stream stream = archive.CreateEntry("Deployment.xml").Open())
                    {
                        // The copy is synchronous and ignores the cancellation token; only the
                        // send below can be cancelled.
                        uploadStream.CopyTo(stream);
                    }
                }
            }

            // The request is built and sent by hand on a client for the returned URL, so the
            // headers from SetRequestHeaders are not added to it.
            var client = ClientFactory.GetHttpClient(url, null, Timeout);

            using (FileStream fileStream = new FileStream(tempFilePath, FileMode.Open))
            {
                var requestUri = new Uri(url);
                var request = new HttpRequestMessage
                {
                    RequestUri = requestUri,
                    Method = HttpMethod.Put,
                    Content = new StreamContent(fileStream)
                };
                // The body is the zip bytes streamed from disk, labelled as application/zip.
                request.Content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/zip");

                var response = await client.SendAsync(request, cancelToken).ConfigureAwait(false);
                CheckHttpResponse(response);
            }

            // Delete the temp file after upload
            try { File.Delete(tempFilePath); }
            catch (Exception ex)
            {
                // We do not have any use for this file after the upload completes, but log in case the file system behaves unexpectedly.
                Logging.Logger.Warn("Unexpected error deleting temp file when uploading to ZALVATRO Cloud.", ex);
            }
        }
    }
}
