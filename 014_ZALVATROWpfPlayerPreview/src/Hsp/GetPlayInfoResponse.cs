namespace ZALVATRO.WpfPlayerPreview.Hsp;

/// <summary>
/// The container's reply to GetPlayInfo and AdvanceContent: the names of the regions it is playing.
/// </summary>
public class GetPlayInfoResponse : HspResponse
{
    public List<string> Regions { get; set; } = [];
}
