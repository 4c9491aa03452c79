namespace ZALVATRO.WpfPlayerPreview.Hsp;

/// <summary>
/// What the HSP preview needs from the authoring program: the content cache and the player's data folders, and the
/// cloud it may reach.
/// </summary>
public interface IHspPreviewControllerProvider
{
    string CxbCacheDir { get; }

    string HspDataDir { get; }

    string CloudBaseUrl { get; }

    IEnumerable<string> CloudHosts { get; }
}
