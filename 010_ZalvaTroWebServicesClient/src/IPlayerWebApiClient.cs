/*
 * Declares the player-facing web calls that PlayerWebApiClient implements, so callers can depend
 * on this contract instead of the concrete HTTP client. Most calls are task-based, while the two
 * criteria lookups and the screenshot download are synchronous.
 */
using ZalvaTro.WebServicesShared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;

namespace ZalvaTro.WebServicesClient;

public interface IPlayerWebApiClient
{
    XmlElement GetCompleteStatusesForCriteria(List<PlayerSearchCriteriaItem> criteria);
    Task<List<ContentFileInfo>> GetFileInfoAsync(string name);
    Task<PlayerProfile> GetPlayerAsync(string name);
    List<PlayerProfile> GetPlayersForCriteria(List<PlayerSearchCriteriaItem> criteria);
    Task<XmlElement> GetProfileStatusAsync(string name, string profileName);
    /// <summary>
    /// The screenshot's last-modified time comes back through the out parameter alongside the
    /// stream.
    /// </summary>
    Stream           GetScreenshot(string     name, out DateTime? lastModified);
    Task<XmlElement> GetStatusesAsync();
    Task PostFileInfoAsync(string id, PostFileInfoRequest request);
    Task PostProfileStatusAsync(string id, string profileName, XmlElement node);
    Task<PlayerProfile> PostPlayerAsync(string name, PlayerProfile playerProfile);
    Task PostScreenshotAsync(Stream filestream, string screenshotPath, Guid playerPublicId);
}
