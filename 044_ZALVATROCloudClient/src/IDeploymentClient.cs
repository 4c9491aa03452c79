/*
 * Declares a client that uploads deployments and also lists folders through its base interface.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVATRO.CloudClient.Deployment;

namespace ZALVATRO.CloudClient;

public interface IDeploymentClient : IFetchFoldersClient
{
    Task UploadDeployment(UploadDeploymentRequest uploadRequest, string defaultWebSignUrl, CancellationToken cancelToken);
}
