/*
 * Builds each service client from a base URL. The port comes from the parsed URL, and every client
 * receives the one HTTP client factory registered in this class. RegisterHttpClientFactory has to
 * be called before any Create method. Until then, ClientFactory holds null, and that null is what
 * the clients receive.
 */
using System;
using ZalvaTro.Base;
using ZALVATRO.CloudClient.Admin;
using ZALVATRO.CloudClient.Deployment;
using ZALVATRO.CloudClient.Devices;
using ZALVATRO.CloudClient.Labels;
using ZALVATRO.UtilWebApiClient;

namespace ZALVATRO.CloudClient;

public static class CloudClientFactory
{
    /// <summary>
    /// Process-wide and replaceable. Clients created before a later registration keep the factory
    /// they were given.
    /// </summary>
    public static IHttpClientFactory ClientFactory { get; private set; } = null!;

    public static void RegisterHttpClientFactory(IHttpClientFactory clientFactory) =>
        ClientFactory = clientFactory;

    /// <summary>
    /// Only this creator and the discovery one accept calls without a token container; the
    /// authentication client gets null when none is passed.
    /// </summary>
    public static IAuthenticationClient CreateAuthenticationClient(
        string baseUrlString,
        IAccessTokenContainer? accessTokenContainer = null
    )
    {
        return new AuthenticationClient(
            baseUrlString,
            GetUri(baseUrlString).Port,
            accessTokenContainer,
            ClientFactory
        );
    }

    public static IAdminCenterClient CreateAdminCenterClient(
        string baseUrlString,
        IAccessTokenContainer accessTokenContainer,
        Guid companyId
    )
    {
        return new AdminCenterClient(
            baseUrlString,
            GetUri(baseUrlString).Port,
            accessTokenContainer,
            companyId,
            ClientFactory
        );
    }

    public static IDeploymentClient CreateDeploymentClient(
        string baseUrlString,
        IAccessTokenContainer accessTokenContainer,
        Guid companyId
    )
    {
        var uri = GetUri(baseUrlString);
        // Unlike the other creators, this one handles a null URL by falling back to port 80
        // instead of reading Port from a null Uri.
        var port = uri is null ? 80 : uri.Port;
        return new DeploymentClient(
            baseUrlString,
            port,
            accessTokenContainer,
            companyId,
            ClientFactory
        );
    }

    public static IDeviceManagementClient CreateDeviceManagementClient(
        string baseUrlString,
        IAccessTokenContainer accessTokenContainer,
        Guid companyId
    )
    {
        return new DeviceManagementClient(
            baseUrlString,
            GetUri(baseUrlString).Port,
            accessTokenContainer,
            companyId,
            ClientFactory
        );
    }

    public static ILabelServiceClient CreateLabelsClient(
        string baseUrlString,
        IAccessTokenContainer accessTokenContainer,
        Guid companyId
    )
    {
        return new LabelServiceClient(
            baseUrlString,
            GetUri(baseUrlString).Port,
            accessTokenContainer,
            companyId,
            ClientFactory
        );
    }

    public static IDiscoveryClient CreateDiscoveryClient(string baseUrlString)
    {
        return new DiscoveryClient(
            baseUrlString,
            GetUri(baseUrlString).Port,
            ClientFactory
        );
    }

    /// <summary>
    /// A null string gives null. A relative or malformed string makes the Uri constructor throw
    /// UriFormatException.
    /// </summary>
    private static Uri? GetUri(string baseUrlString) => baseUrlString is null ? null : new Uri(baseUrlString);
}
