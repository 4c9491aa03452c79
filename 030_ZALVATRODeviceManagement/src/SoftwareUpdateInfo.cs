using System.ComponentModel;
using System.Text.Json;
using ContentManager.Util;
using ZALVATRO.CloudClient;
using ZALVATRO.UtilWebApiClient;

namespace ZALVATRO.DeviceManagement;

/// <summary>
/// A software update the cloud asks for in the shadow's desired state:
/// "softwareUpdate": {"eventId": "..."}.
/// </summary>
public class SoftwareUpdateInfo
{
    internal const string ShadowKey = "softwareUpdate";

    private readonly JsonElement _shadowValue;

    private SoftwareUpdateInfo(string eventId, JsonElement shadowValue)
    {
        EventId = eventId;
        _shadowValue = shadowValue;
    }

    /// <summary>
    /// Names the update in every status sent back to the cloud.
    /// </summary>
    public string EventId { get; }

    internal static bool TryCreate(ShadowUpdateDeltaEventArgs args, out SoftwareUpdateInfo? info)
    {
        info = null;
        if (args.State == null
            || !args.State.TryGetValue(ShadowKey, out var value)
            || value.ValueKind != JsonValueKind.Object
            || !value.TryGetString("eventId", out var eventId)
            || string.IsNullOrEmpty(eventId))
        {
            return false;
        }

        info = new SoftwareUpdateInfo(eventId, value.Clone());
        return true;
    }

    /// <summary>
    /// Reports the update request back as received, so the shadow's desired and reported states
    /// agree and the cloud does not send it again.
    /// </summary>
    internal void UpdateShadow(ShadowUpdateDeltaEventArgs args)
    {
        if (args.NewState != null)
        {
            args.NewState[ShadowKey] = _shadowValue;
        }
    }
}

/// <summary>
/// Raised with a downloaded, unzipped update package before it is installed. A handler that cannot
/// install it sets Cancel (and CancelReason), and the cloud is told the update failed.
/// </summary>
public class SoftwareUpdateEventArgs : CancelEventArgs
{
    public SoftwareUpdateEventArgs(SoftwareUpdateInfo info, DirectoryInfo directory)
    {
        Info = info ?? throw new ArgumentNullException(nameof(info));
        Directory = directory ?? throw new ArgumentNullException(nameof(directory));
    }

    public SoftwareUpdateInfo Info { get; }

    public string EventId => Info.EventId;

    public DirectoryInfo Directory { get; }

    public string? CancelReason { get; set; }
}

/// <summary>
/// Tells where a device's software update package is downloaded from.
/// </summary>
public interface ISoftwareUpdateService
{
    Task<string> GetPackageUrl(string companyId, string deviceId, CancellationToken cancelToken);
}

internal enum SoftwareUpdateStatus
{
    InProgress,
    Failed,
    Success
}

internal interface ISoftwareUpdateStatusReporter
{
    Task SendSoftwareUpdateStatus(SoftwareUpdateStatus status, string message, string eventId);
}

/// <summary>
/// Asks the device management service for the package URL, with the device's access token.
/// </summary>
internal class DefaultSoftwareUpdateService : ISoftwareUpdateService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly string _accessToken;

    public DefaultSoftwareUpdateService(IHttpClientFactory httpClientFactory, string accessToken)
    {
        _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _accessToken = accessToken;
    }

    public async Task<string> GetPackageUrl(string companyId, string deviceId, CancellationToken cancelToken)
    {
        var url = $"{Settings.EffectiveBaseUrl}v1/companies/{companyId}/devices/{deviceId}/software-update";
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        Net.AddBearerToken(_accessToken, request);
        var httpClient = _httpClientFactory.GetHttpClient(Settings.EffectiveBaseUrl);
        using var response = await httpClient.SendAsync(request, cancelToken).ConfigureAwait(false);
        var json = await CloudUtils.HandleJsonElementResponseAsync(response).ConfigureAwait(false);
        return json.GetNonEmptyString("url");
    }
}
