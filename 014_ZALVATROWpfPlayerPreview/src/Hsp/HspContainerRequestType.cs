namespace ZALVATRO.WpfPlayerPreview.Hsp;

/// <summary>
/// The "type" of a request the HSP container sends to this host (matched by name, ignoring case).
/// </summary>
public enum HspContainerRequestType
{
    Init,
    Error,
}
