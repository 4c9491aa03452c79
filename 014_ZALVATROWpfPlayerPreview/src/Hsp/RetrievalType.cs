namespace ZALVATRO.WpfPlayerPreview.Hsp;

/// <summary>
/// How the player came by a cached file; kept in the cache map as its number (RetrievalId).
/// </summary>
internal enum RetrievalType
{
    Download = 0,
    Native = 1,
    Indeterminate = 2,
    Custom = 3,
}
