/*
 * Carries the stream, name and optional parent folder id for a deployment upload; the values are
 * stored unchecked, and this class holds the stream without disposing it.
 */
using System.IO;
using ZALVATRO.UtilWebApiClient;

namespace ZALVATRO.CloudClient.Deployment
{
    public class UploadDeploymentRequest
    {
        public UploadDeploymentRequest(Stream uploadStream,
                                       string deploymentName,
                                       string parentFolderId)
        {
            UploadStream = uploadStream;
            DeploymentName = deploymentName;
            ParentFolderId = parentFolderId;
        }

        public Stream UploadStream { get; }

        public string DeploymentName { get; }

        public string? ParentFolderId { get; }
    }
}
