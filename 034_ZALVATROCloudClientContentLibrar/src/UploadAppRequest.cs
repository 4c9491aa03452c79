/*
 * Pairs a stream to upload with a deployment name; both are set in the constructor and read-only
 * after that.
 */
namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class UploadAppRequest
    {
        public UploadAppRequest(Stream uploadStream, string deploymentName)
        {
            UploadStream = uploadStream;
            DeploymentName = deploymentName;
        }

        public Stream UploadStream { get; }

        public string DeploymentName { get; }
    }
}
