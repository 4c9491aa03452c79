using System.Text.Json.Serialization;

namespace ZALVATRO.WpfPlayerPreview.Hsp;

/// <summary>
/// The "type" of a request this host sends to the HSP container; written by name, as the container's own requests
/// name theirs.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum HspRequestType
{
    UpdateToken,
    UpdateCloudLabels,
    GetPlayInfo,
    AdvanceContent,
    UpdateTimeSource,
    Exit,
}
