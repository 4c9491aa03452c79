using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using ContentManager.Util;

namespace ZALVATRO.DeviceManagement;

/// <summary>
/// A message received on the company topic.
/// </summary>
internal class CompanyMessage
{
    public CompanyMessage(string companyId, string body)
    {
        CompanyId = companyId;
        Body = body;
    }

    public string CompanyId { get; }

    public string Body { get; }
}

/// <summary>
/// A message received on this device's topic.
/// </summary>
internal class DeviceMessage
{
    public DeviceMessage(string companyId, string deviceId, string body)
    {
        CompanyId = companyId;
        DeviceId = deviceId;
        Body = body;
    }

    public string CompanyId { get; }

    public string DeviceId { get; }

    public string Body { get; }
}

/// <summary>
/// The device's access token for the cloud's REST services: {"token": "..."}.
/// </summary>
public class TokenMessage
{
    private const string TokenKey = "token";

    private TokenMessage(string token)
    {
        Token = token;
    }

    public string Token { get; }

    /// <summary>
    /// Names the token in logs without giving it away: the first 8 hex digits of its SHA-256.
    /// </summary>
    public string Thumbprint
    {
        get
        {
            using var sha = SHA256.Create();
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Token));
            return string.Concat(hash.Take(4).Select(b => b.ToString("x2")));
        }
    }

    internal static bool Match(JsonElement jobj)
    {
        return jobj.ValueKind == JsonValueKind.Object
            && jobj.TryGetString(TokenKey, out var token)
            && !string.IsNullOrEmpty(token);
    }

    internal static TokenMessage FromJson(JsonElement jobj)
    {
        return new TokenMessage(jobj.GetNonEmptyString(TokenKey));
    }
}

/// <summary>
/// A new deployment version for a channel: {"deploymentName", "deploymentVersion", "url"}.
/// </summary>
public class DeploymentMessage
{
    private DeploymentMessage(string deploymentName, string? deploymentVersion, string? url)
    {
        DeploymentName = deploymentName;
        DeploymentVersion = deploymentVersion;
        Url = url;
    }

    public string DeploymentName { get; }

    public string? DeploymentVersion { get; }

    /// <summary>
    /// The signed URL the deployment package is downloaded from.
    /// </summary>
    public string? Url { get; }

    internal static bool Match(JsonElement jobj)
    {
        return jobj.ValueKind == JsonValueKind.Object
            && jobj.TryGetString("deploymentName", out var name)
            && !string.IsNullOrEmpty(name);
    }

    internal static DeploymentMessage FromJObject(JsonElement jobj)
    {
        jobj.TryGetString("deploymentVersion", out var version);
        jobj.TryGetString("url", out var url);
        return new DeploymentMessage(jobj.GetNonEmptyString("deploymentName"), version, url);
    }
}

/// <summary>
/// The device's status in the cloud, e.g. {"status": "deleted"}.
/// </summary>
internal class StatusMessage
{
    private StatusMessage(string status)
    {
        Status = status;
    }

    public string Status { get; }

    internal static bool Match(JsonElement jobj)
    {
        return jobj.ValueKind == JsonValueKind.Object
            && jobj.TryGetString("status", out var status)
            && !string.IsNullOrEmpty(status);
    }

    internal static StatusMessage FromJson(JsonElement jobj)
    {
        return new StatusMessage(jobj.GetNonEmptyString("status"));
    }
}

/// <summary>
/// The cloud's answer to a log upload request: where to post the zipped logs, with the form fields
/// the upload needs. {"command": "logs", "uploadUrl", "uploadBody": {...}, "destination"}.
/// </summary>
public class LogMessage
{
    private LogMessage(string uploadUrl, IDictionary<string, string> uploadBody, string? destination)
    {
        UploadUrl = uploadUrl;
        UploadBody = uploadBody;
        Destination = destination;
    }

    public string UploadUrl { get; }

    public IDictionary<string, string> UploadBody { get; }

    /// <summary>
    /// The file name of the uploaded zip.
    /// </summary>
    public string? Destination { get; }

    internal static bool Match(JsonElement jobj)
    {
        return jobj.ValueKind == JsonValueKind.Object
            && jobj.TryGetString("command", out var command)
            && command == "logs";
    }

    internal static LogMessage FromJson(JsonElement jobj)
    {
        string uploadUrl = jobj.GetNonEmptyString("uploadUrl");
        var uploadBody = jobj.TryGetProperty("uploadBody", out var bodyEl) && bodyEl.ValueKind == JsonValueKind.Object
            ? bodyEl.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ToString())
            : new Dictionary<string, string>();
        jobj.TryGetString("destination", out var destination);
        return new LogMessage(uploadUrl, uploadBody, destination);
    }
}
