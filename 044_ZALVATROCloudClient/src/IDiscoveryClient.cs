using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVATRO.CloudClient;

/// <summary>
/// Fetches the details needed to connect to the IoT hub. Each dictionary entry pairs a hub name
/// with its token.
/// </summary>
public interface IDiscoveryClient
{
    /// <summary>
    /// Returns the IoT registration info to construct an IoT client.
    /// Key = IotHubName, Value = Token.
    /// </summary>
    Task<IDictionary<string, string>> GetIotInfoAsync(CancellationToken cancelToken);
}
