/*
 * Implements the player contract as thin wrappers over the inherited request helpers. Each method
 * builds a relative path under players and, where needed, a query string whose values are escaped
 * with Uri.EscapeDataString, then hands both to a GET or POST helper. Status and criteria-status
 * calls go through the XML helpers with XmlElement payloads, while profile, file-info and
 * player-list calls go through the JSON helpers. The constructor that is used decides how the base
 * class authenticates.
 */
using ZalvaTro.Base;
using ZalvaTro.WebServicesShared;
using ZALVATRO.UtilWebApiClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace ZalvaTro.WebServicesClient;

public class PlayerWebApiClient : ZalvatroServicesWebApiClientBase, IPlayerWebApiClient
{
    /// <summary>
    /// Passes an existing access token container to the base class instead of a username and
    /// password.
    /// </summary>
    public PlayerWebApiClient(string zalvatroServicesUrl, int port, IAccessTokenContainer accessTokenContainer, IHttpClientFactory clientFactory)
        : base(zalvatroServicesUrl, port, accessTokenContainer, clientFactory)
    {
    }

    public PlayerWebApiClient(string zalvatroServicesUrl, int port, string username, string password, IHttpClientFactory clientFactory)
        : base(zalvatroServicesUrl, port, username, password, clientFactory)
    {
    }

    public async Task<XmlElement> GetProfileStatusAsync(string name, string profileName)
    {
        // A null profileName is sent as an empty profile value, so name Bob with no profile gives
        // name=Bob&profile=; a null name makes EscapeDataString throw ArgumentNullException.
        var queryString = $"name={System.Uri.EscapeDataString(name)}&profile={System.Uri.EscapeDataString(profileName ?? string.Empty)}";

        return await GetObjectXmlAsync<XmlElement>("players/status", queryString);
    }

    public async Task<XmlElement> GetStatusesAsync()
    {
        return await GetObjectXmlAsync<XmlElement>("players/statuses");
    }

    public XmlElement GetCompleteStatusesForCriteria(List<PlayerSearchCriteriaItem> criteria)
    {
        return PostObjectXml<List<PlayerSearchCriteriaItem>, XmlElement>("players/completestatusesforcriteria", string.Empty, criteria);
    }

    public Stream GetScreenshot(string name, out DateTime? lastModified)
    {
        // Build up the QueryString we'll send in the Request
        var queryString = $"name={System.Uri.EscapeDataString(name)}";

        // A default CancellationToken can never be canceled, so this synchronous download runs
        // until the helper returns.
        return GetAsStreamWithLastModified($"players/screenshot", queryString, new CancellationToken(), out lastModified);
    }

    public async Task PostScreenshotAsync(Stream fileStream, string screenshotPath, Guid playerPublicId)
    {
        // Disposing the multipart content when the method ends also disposes the StreamContent and
        // with it the caller's fileStream, even when the post throws.
        using var content = new MultipartFormDataContent();

        // Only the file-name part of the path goes in the Content-Disposition header, so a path
        // ending in shots/a.png sends a.png.
        var streamContent = new StreamContent(fileStream) {Headers = {ContentDisposition = new ContentDispositionHeaderValue("attachment") {FileName = Path.GetFileName(screenshotPath)}}};

        content.Add(streamContent);

        // The capture time is read from the file on disk, not from the stream, so screenshotPath
        // must still name that file; it is sent in the custom header as a round-trip ISO 8601
        // string.
        var whenTaken = File.GetLastWriteTimeUtc(screenshotPath);

        var httpHeaders = new Dictionary<string, string>
        {
            {Constants.HeaderPlayerPublicId, playerPublicId.ToString()},
            {Constants.HeaderWhenTaken, whenTaken.ToString("O")}
        };

        await PostContentAsync("players/screenshot", content, httpHeaders);
    }

    public async Task<List<ContentFileInfo>> GetFileInfoAsync(string name)
    {
        var queryString = $"name={System.Uri.EscapeDataString(name)}";

        return await GetObjectJsonAsync<List<ContentFileInfo>>("players/fileinfo", queryString);
    }

    public async Task<PlayerProfile> GetPlayerAsync(string name)
    {
        var queryString = $"name={System.Uri.EscapeDataString(name)}";

        return await GetObjectJsonAsync<PlayerProfile>("players", queryString);
    }

    public List<PlayerProfile> GetPlayersForCriteria(List<PlayerSearchCriteriaItem> criteria)
    {
        return PostObjectJson<List<PlayerSearchCriteriaItem>, List<PlayerProfile>>("players/playersforcriteria", string.Empty, criteria);
    }

    public async Task PostProfileStatusAsync(string id, string profileName, XmlElement node)
    {
        var queryString = string.Empty;
        var path        = $"players/{System.Uri.EscapeDataString(id)}/status";

        // A null or whitespace profileName leaves the query string empty, so the status is posted
        // without a profile parameter.
        if (!string.IsNullOrWhiteSpace(profileName))
        {
            queryString = $"profile={System.Uri.EscapeDataString(profileName)}";
        }
            
        await PostXmlAsync(path, queryString, node);
    }

    public async Task<PlayerProfile> PostPlayerAsync(string name, PlayerProfile playerProfile)
    {
        var queryString = $"name={System.Uri.EscapeDataString(name)}";

        return await PostJsonAsync<PlayerProfile, PlayerProfile>("players", queryString, playerProfile);
    }

    public async Task PostFileInfoAsync(string id, PostFileInfoRequest request)
    {
        var path = $"players/{System.Uri.EscapeDataString(id)}/fileinfo";

        await PostObjectJsonAsync(path, string.Empty, request);
    }
}
